using System.Threading;

namespace Welremex.Threading
{
	/// <summary>
	/// A non-reentrant lock that spins while another thread holds it.
	/// </summary>
	public class SpinLock
	{
		int locked;

		public void Enter()
		{
			if (Interlocked.CompareExchange(ref locked, 1, 0) == 0)
			{
				return;
			}
			SpinWait spin = new SpinWait();
			while (Interlocked.CompareExchange(ref locked, 1, 0) != 0)
			{
				spin.SpinOnce();
			}
		}

		public void Exit()
		{
			Volatile.Write(ref locked, 0);
		}
	}
}
