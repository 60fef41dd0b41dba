using System;
using System.Collections.Generic;
using UnityEngine;

namespace Welremex
{
	/// <summary>
	/// Thread-safe log: every line goes to standard output and to the registered external logs.
	/// A format with no arguments is written as is, so text with braces needs no escaping.
	/// </summary>
	public static class Log
	{
		static readonly object lockObject = new object();
		static readonly List<Action<LogMessage>> externalLogs = new List<Action<LogMessage>>();
		static readonly List<Action<LogExceptionMessage>> externalExceptionLogs = new List<Action<LogExceptionMessage>>();

		public static void AddExternalLog(Action<LogMessage> log)
		{
			lock (lockObject)
			{
				externalLogs.Add(log);
			}
		}

		public static void AddExternalExceptionLog(Action<LogExceptionMessage> log)
		{
			lock (lockObject)
			{
				externalExceptionLogs.Add(log);
			}
		}

		public static void Write(string format, params object[] args)
		{
			WriteLine(LogType.Log, Format(format, args));
		}

		public static void WriteWarning(string format, params object[] args)
		{
			WriteLine(LogType.Warning, Format(format, args));
		}

		public static void WriteError(string format, params object[] args)
		{
			WriteLine(LogType.Error, Format(format, args));
		}

		public static void WriteException(Exception exception)
		{
			WriteExceptionLine(exception.Message, exception);
		}

		/// <summary>
		/// The exception is logged in full after the formatted message; args only fill the format.
		/// </summary>
		public static void WriteException(string format, Exception exception, params object[] args)
		{
			WriteExceptionLine(Format(format, args), exception);
		}

		static string Format(string format, object[] args)
		{
			if (args == null || args.Length == 0)
			{
				return format;
			}
			return string.Format(format, args);
		}

		static void WriteLine(LogType type, string text)
		{
			lock (lockObject)
			{
				switch (type)
				{
					case LogType.Warning:
						Console.WriteLine("[Warning] " + text);
						break;
					case LogType.Error:
						Console.WriteLine("[Error] " + text);
						break;
					default:
						Console.WriteLine(text);
						break;
				}
				LogMessage message = new LogMessage(type, text);
				for (int i = 0; i < externalLogs.Count; i++)
				{
					externalLogs[i](message);
				}
			}
		}

		static void WriteExceptionLine(string text, Exception exception)
		{
			lock (lockObject)
			{
				Console.WriteLine("[Exception] " + text);
				Console.WriteLine(exception);
				LogExceptionMessage message = new LogExceptionMessage(text, exception);
				for (int i = 0; i < externalExceptionLogs.Count; i++)
				{
					externalExceptionLogs[i](message);
				}
			}
		}
	}
}
