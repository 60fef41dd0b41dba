// Stand-in of Unity's engine API: UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode); scenes are those the program's start registered with PlayerLoopHost.RegisterScene.
using System;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		readonly LoadedScene loaded;

		internal Scene(LoadedScene loaded)
		{
			this.loaded = loaded;
		}

		public string name
		{
			get { return loaded == null ? null : loaded.Name; }
		}

		public bool isLoaded
		{
			get { return loaded != null && loaded.loaded; }
		}
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		// Builds the scene now; Single first unloads every loaded scene, Additive keeps them.
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			PlayerLoopHost.LoadScene(sceneName, mode == LoadSceneMode.Single);
		}

		// Destroys the scene's objects (at the frame's end, during a frame); the operation is done at once.
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			LoadedScene scene = PlayerLoopHost.FindLoadedScene(sceneName);
			if (scene == null)
				throw new ArgumentException("Scene to unload is invalid");
			PlayerLoopHost.UnloadScene(scene);
			return new AsyncOperation();
		}

		// A loaded scene by its name or path; an invalid scene when none is loaded.
		public static Scene GetSceneByName(string name)
		{
			return new Scene(PlayerLoopHost.FindLoadedScene(name));
		}
	}
}
