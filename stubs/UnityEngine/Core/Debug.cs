// Stand-in of Unity's engine API: UnityEngine.Debug's log calls, written to the console (stdout), and LogType.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Write(message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Write(string.Format(format, args));
		}

		public static void LogError(object message)
		{
			Write(message);
		}

		public static void LogException(Exception exception)
		{
			Write(exception);
		}

		static void Write(object message)
		{
			Console.Out.WriteLine(message == null ? "Null" : message.ToString());
		}
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}
}
