using System;

namespace Welremex
{
	/// <summary>
	/// One exception handed to the external logs registered with Log.AddExternalExceptionLog.
	/// </summary>
	public struct LogExceptionMessage
	{
		public string payload;
		public Exception exception;

		public LogExceptionMessage(string payload, Exception exception)
		{
			this.payload = payload;
			this.exception = exception;
		}
	}
}
