using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RollbackLib.src.utils
{
	/// <summary>
	/// AES with a key derived from a password; the text form is base64 of the IV and the cipher
	/// text, so the same password decrypts what it encrypted.
	/// </summary>
	public class Crypto
	{
		private static readonly byte[] m_salt = Encoding.UTF8.GetBytes("Rollback e-mail table");
		private readonly byte[] m_key;

		public Crypto(string password)
		{
			using (Rfc2898DeriveBytes derived = new Rfc2898DeriveBytes(password, m_salt, 1000))
			{
				m_key = derived.GetBytes(32);
			}
		}

		public string Encrypt(string plainText)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = m_key;
				aes.GenerateIV();
				using (MemoryStream output = new MemoryStream())
				{
					output.Write(aes.IV, 0, aes.IV.Length);
					using (CryptoStream cs = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						byte[] plain = Encoding.UTF8.GetBytes(plainText);
						cs.Write(plain, 0, plain.Length);
					}
					return Convert.ToBase64String(output.ToArray());
				}
			}
		}

		public string Decrypt(string cipherText)
		{
			byte[] data = Convert.FromBase64String(cipherText);
			using (Aes aes = Aes.Create())
			{
				byte[] iv = new byte[aes.BlockSize / 8];
				Array.Copy(data, iv, iv.Length);
				aes.Key = m_key;
				aes.IV = iv;
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
				{
					byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
					return Encoding.UTF8.GetString(plain);
				}
			}
		}
	}
}
