// Stand-in of Unity's engine API: UnityEngine.Resources; the loadable objects are those the program's start registered with PlayerLoopHost.RegisterResource.
namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path)
		{
			return PlayerLoopHost.LoadResource(path);
		}

		// Null when nothing is registered under path or it is not a T.
		public static T Load<T>(string path) where T : Object
		{
			return PlayerLoopHost.LoadResource(path) as T;
		}
	}
}
