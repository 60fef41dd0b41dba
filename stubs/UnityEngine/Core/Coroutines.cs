// Stand-in of Unity's engine API: coroutines (Coroutine, YieldInstruction, CustomYieldInstruction, AsyncOperation) and the host's part that steps them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}
	}

	// Yielding one waits while keepWaiting is true.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset()
		{
		}
	}

	// Operations here finish before they are returned.
	public class AsyncOperation : YieldInstruction
	{
	}

	public static partial class PlayerLoopHost
	{
		static readonly List<Coroutine> coroutines = new List<Coroutine>();

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine);
			if (Advance(c))
				coroutines.Add(c);
			return c;
		}

		// Resumes every coroutine whose wait is over; those of destroyed or inactive objects stop, as in Unity.
		static void StepCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
				{
					coroutines.Remove(c);
					continue;
				}
				if (!Advance(c))
					coroutines.Remove(c);
			}
		}

		// Runs the coroutine to its next wait; false once it has finished.
		static bool Advance(Coroutine c)
		{
			try
			{
				while (true)
				{
					if (c.waitingOn is Coroutine other && !other.done)
						return true;
					c.waitingOn = null;
					IEnumerator top = c.stack.Peek();
					if (!top.MoveNext())
					{
						c.stack.Pop();
						if (c.stack.Count == 0)
							break;
						continue;
					}
					object yielded = top.Current;
					if (yielded is IEnumerator nested)
					{
						c.stack.Push(nested);
						continue;
					}
					c.waitingOn = yielded;
					return true;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			c.done = true;
			return false;
		}
	}
}
