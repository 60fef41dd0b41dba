namespace Welremex
{
	/// <summary>
	/// A reference that does not keep its target alive.
	/// </summary>
	public class WeakReference<T> where T : class
	{
		readonly System.WeakReference<T> reference;

		public WeakReference(T target)
		{
			reference = new System.WeakReference<T>(target);
		}

		public bool TryGetValue(out T value)
		{
			return reference.TryGetTarget(out value);
		}

		public bool IsAlive
		{
			get
			{
				T value;
				return reference.TryGetTarget(out value);
			}
		}
	}
}
