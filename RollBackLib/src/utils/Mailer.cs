using System.Net;
using System.Net.Mail;

namespace RollbackLib.src.utils
{
	public static class Mailer
	{
		/// <summary>
		/// Sends an HTML mail to emailId through the SMTP server, signing in as emailId.
		/// </summary>
		public static void sendEmail(string host, int port, bool useSsl, string emailId, string password, string from, string subject, string text)
		{
			using (MailMessage message = new MailMessage(from, emailId, subject, text))
			using (SmtpClient client = new SmtpClient(host, port))
			{
				message.IsBodyHtml = true;
				client.EnableSsl = useSsl;
				client.Credentials = new NetworkCredential(emailId, password);
				client.Send(message);
			}
		}
	}
}
