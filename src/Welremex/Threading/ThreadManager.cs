using System;
using System.Collections.Generic;
using System.Threading;
using Welremex.Collections;

namespace Welremex.Threading
{
	/// <summary>
	/// Queues work from any thread to run on the main thread, at the next ExecuteMainThread or after a delay.
	/// </summary>
	public static class ThreadManager
	{
		static Thread mainThread;
		static readonly object queueLock = new object();
		static readonly Queue<Action> queued = new Queue<Action>();
		static readonly BinaryHeap<double, Action> delayed = new BinaryHeap<double, Action>(16, (a, b) => a < b);

		/// <summary>
		/// Records the calling thread as the main thread.
		/// </summary>
		public static void SetMainThread()
		{
			mainThread = Thread.CurrentThread;
		}

		/// <summary>
		/// Queues an action for the next ExecuteMainThread.
		/// </summary>
		public static void InvokeOnMainThread(Action action)
		{
			lock (queueLock)
			{
				queued.Enqueue(action);
			}
		}

		/// <summary>
		/// Queues an action for the first ExecuteMainThread at least secondsDelay seconds from now.
		/// </summary>
		public static void InvokeOnMainThread(Action action, double secondsDelay)
		{
			double runAt = Time.SecondsSinceStartDouble + secondsDelay;
			lock (queueLock)
			{
				delayed.Add(runAt, action);
			}
		}

		/// <summary>
		/// Runs the actions queued before this call and the delayed ones whose time has come, in order.
		/// Actions queued while it runs wait for the next call. An exception is logged and the rest still run.
		/// </summary>
		public static void ExecuteMainThread()
		{
			double now = Time.SecondsSinceStartDouble;
			int count;
			lock (queueLock)
			{
				while (delayed.Count > 0 && delayed.PeekMinKey() <= now)
				{
					queued.Enqueue(delayed.ExtractValueMin());
				}
				count = queued.Count;
			}
			for (int i = 0; i < count; i++)
			{
				Action action;
				lock (queueLock)
				{
					if (queued.Count == 0)
					{
						return;
					}
					action = queued.Dequeue();
				}
				try
				{
					action();
				}
				catch (Exception e)
				{
					Log.WriteException(e);
				}
			}
		}

		public static void Sleep(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}
	}
}
