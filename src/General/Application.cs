/*
 * Coordinates shutdown. OnQuit queues described actions in a heap keyed by order, and Kill drains
 * it once, lowest order first, logging each step and any exception before marking the process no
 * longer alive. StartAsyncQuitToComplete runs work on the thread pool while two counters track how
 * many jobs were started and finished. The OnQuitEarly and OnQuitLate mod callbacks block, polling
 * every 100 ms, until the finished count catches up. QueueKill only raises IsQuitQueued and runs
 * nothing itself.
 */
using System;
using System.Threading;
using General.Settings;
using static ModLoader;
using Welremex;
using Welremex.Collections;

namespace General
{
	[ModManager]
	public static class Application
	{
		public static bool IsAlive
		{
			get
			{
				return Application.isAlive;
			}
		}

		public static bool IsQuiting
		{
			get
			{
				return Application.isQuiting;
			}
		}

		public static bool IsQuitQueued
		{
			get
			{
				return Application.isQuitQueued;
			}
		}

		public static void StartAsyncQuitToComplete(Action action)
		{
			// Counted before queueing, so a waiter never sees the job as absent while it runs;
			// undone below if queueing throws.
			Application.OnQuitWaitsToComplete++;
			try
			{
				ThreadPool.QueueUserWorkItem(delegate(object obj)
				{
					try
					{
						((Action)obj)();
					}
					catch (Exception ex)
					{
						Log.WriteException("Error executing async quit method: {0}", ex, ex);
					}
					finally
					{
						// In finally so that a throwing action still counts as done and the wait
						// loops end.
						Interlocked.Increment(ref Application.OnQuitWaitsCompleted);
					}
				}, action);
			}
			catch (Exception ex)
			{
				Log.WriteException("Error executing async quit method: {0}", ex, ex);
				Application.OnQuitWaitsToComplete--;
			}
		}

		public static void OnQuit(int order, Action action, string description)
		{
			// Lower order values are extracted first by Kill, e.g. order 0 runs before order 10.
			Application.OnQuitActions.Add(order, new Application.OnQuitAction(action, description));
		}

		public static void QueueKill()
		{
			Application.isQuitQueued = true;
		}

		public static void Kill()
		{
			// After the first Kill, isAlive is false, so later calls do nothing.
			if (Application.isAlive)
			{
				Application.isQuiting = true;
				// Taken once before draining so the log shows each action as #n of the starting
				// total.
				int count = Application.OnQuitActions.Count;
				int index = 0;
				while (Application.OnQuitActions.Count > 0)
				{
					try
					{
						Application.OnQuitActions.ExtractValueMin().Invoke(index, count);
					}
					catch (Exception ex)
					{
						// A failing action is logged and the loop moves on; every queued action is
						// still extracted.
						Log.WriteException("Exception in OnQuit action: ", ex);
					}
					index++;
				}
				Log.Write("OnQuit complete.");
				Application.isAlive = false;
			}
		}

		[ModCallback(ModLoader.EModCallbackType.OnQuitEarly, "welremex.shared.waitforasyncquitsearly")]
		private static void OnWaitForQuitsEarly()
		{
			// Only waits while fewer jobs have finished than were started.
			if (Application.OnQuitWaitsToComplete > 0 && Application.OnQuitWaitsToComplete > Application.OnQuitWaitsCompleted)
			{
				Log.Write("Waiting for {0} async quits (done {1})", Application.OnQuitWaitsToComplete, Application.OnQuitWaitsCompleted);
				int remaining = Application.OnQuitWaitsToComplete - Application.OnQuitWaitsCompleted;
				if (remaining > 0)
				{
					while (remaining > 0)
					{
						Log.Write("Waiting for {0} async onquits to complete", remaining);
						Thread.Sleep(100);
						remaining = Application.OnQuitWaitsToComplete - Application.OnQuitWaitsCompleted;
					}
				}
				Log.Write("Completed async quits");
			}
		}

		[ModCallback(ModLoader.EModCallbackType.OnQuitLate, "welremex.shared.waitforasyncquits")]
		private static void OnWaitForQuits()
		{
			// Unlike the early check, this logs whenever any async job was ever started, even if
			// all have finished.
			if (Application.OnQuitWaitsToComplete > 0)
			{
				Log.Write("Waiting for {0} async quits (done {1})", Application.OnQuitWaitsToComplete, Application.OnQuitWaitsCompleted);
				int remaining = Application.OnQuitWaitsToComplete - Application.OnQuitWaitsCompleted;
				if (remaining > 0)
				{
					while (remaining > 0)
					{
						Log.Write("Waiting for {0} async onquits to complete", remaining);
						Thread.Sleep(100);
						remaining = Application.OnQuitWaitsToComplete - Application.OnQuitWaitsCompleted;
					}
				}
				Log.Write("Completed async quits");
			}
		}

		private static bool isQuitQueued = false;

		private static bool isAlive = true;

		private static bool isQuiting = false;

		private static BinaryHeap<int, Application.OnQuitAction> OnQuitActions = new BinaryHeap<int, Application.OnQuitAction>(20, (int a, int b) => a < b);

		public static int OnQuitWaitsToComplete = 0;

		public static int OnQuitWaitsCompleted = 0;

		private struct OnQuitAction
		{
			public OnQuitAction(Action action, string description)
			{
				this.action = action;
				this.description = description;
			}

			public void Invoke(int idx, int idxMax)
			{
				Log.Write("Invoking OnQuitAction #{0}/{1}: {2}", idx + 1, idxMax, this.description);
				if (this.action != null)
				{
					this.action();
				}
			}

			private readonly Action action;

			private readonly string description;
		}
	}
}
