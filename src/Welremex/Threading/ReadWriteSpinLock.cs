using System.Threading;

namespace Welremex.Threading
{
	/// <summary>
	/// A non-reentrant spinning lock for many readers or one writer.
	/// </summary>
	public class ReadWriteSpinLock
	{
		// -1 while a writer holds it, otherwise the number of readers.
		int state;

		public void EnterReader()
		{
			SpinWait spin = new SpinWait();
			while (true)
			{
				int current = Volatile.Read(ref state);
				if (current >= 0 && Interlocked.CompareExchange(ref state, current + 1, current) == current)
				{
					return;
				}
				spin.SpinOnce();
			}
		}

		public void ExitReader()
		{
			Interlocked.Decrement(ref state);
		}

		public void EnterWriter()
		{
			SpinWait spin = new SpinWait();
			while (Interlocked.CompareExchange(ref state, -1, 0) != 0)
			{
				spin.SpinOnce();
			}
		}

		public void ExitWriter()
		{
			Volatile.Write(ref state, 0);
		}
	}
}
