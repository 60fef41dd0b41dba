/*
 * Keeps process-wide running totals of bytes sent and received; the add methods use Interlocked so
 * several network threads can report counts at once.
 */
using System.Threading;

namespace General.Networking.Statistics
{
	public static class NetworkStatistics
	{
		public static long BytesReceived
		{
			get
			{
				return NetworkStatistics.Received;
			}
		}

		public static long BytesSent
		{
			get
			{
				return NetworkStatistics.Sent;
			}
		}

		public static void ReceiveBytes(int count)
		{
			Interlocked.Add(ref NetworkStatistics.Received, count);
		}

		public static void SendBytes(int count)
		{
			Interlocked.Add(ref NetworkStatistics.Sent, count);
		}

		private static long Received = 0L;

		private static long Sent = 0L;
	}
}
