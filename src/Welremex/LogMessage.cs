using UnityEngine;

namespace Welremex
{
	/// <summary>
	/// One line handed to the external logs registered with Log.AddExternalLog.
	/// </summary>
	public struct LogMessage
	{
		public LogType type;
		public string payload;

		public LogMessage(LogType type, string payload)
		{
			this.type = type;
			this.payload = payload;
		}
	}
}
