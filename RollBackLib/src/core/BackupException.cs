using System;

namespace RollBackLib.src.core
{
	/// <summary>
	/// Raised when a job cannot be added, prepared or run; the message is meant for the user.
	/// </summary>
	public class BackupException : Exception
	{
		public BackupException(string message) : base(message) { }

		public BackupException(string message, Exception innerException) : base(message, innerException) { }
	}
}
