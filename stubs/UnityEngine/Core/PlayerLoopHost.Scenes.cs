// Stand-in of Unity's engine API: the host's part (not Unity's API) that holds the scenes and resources a program's start registers by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// One loaded instance of a scene; GameObjects point at the one they belong to.
	internal sealed class LoadedScene
	{
		internal string path;
		internal bool loaded = true;

		// As in Unity, a scene's name is the last part of its path.
		internal string Name
		{
			get { return NameOf(path); }
		}

		internal static string NameOf(string path)
		{
			return path.Substring(path.LastIndexOf('/') + 1);
		}

		internal bool Matches(string nameOrPath)
		{
			return nameOrPath == path || nameOrPath == Name;
		}
	}

	public static partial class PlayerLoopHost
	{
		static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		static readonly Dictionary<string, Func<Object>> resourceMakers = new Dictionary<string, Func<Object>>();
		static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		static readonly List<LoadedScene> loadedScenes = new List<LoadedScene>();
		static LoadedScene buildingScene;
		static LoadedScene activeScene;
		static int makingAsset;

		// The scene that SceneManager.LoadScene(name) builds: build creates its objects as the scene file would.
		public static void RegisterScene(string name, Action build)
		{
			sceneBuilders[name] = build;
		}

		// The object that Resources.Load(path) returns: made on the first load, then kept; it is an asset (no scene, no loop).
		public static void RegisterResource(string path, Func<Object> make)
		{
			resourceMakers[path] = make;
			resources.Remove(path);
		}

		// Objects made when no scene was loaded yet belong to the untitled first scene, as in Unity.
		internal static LoadedScene ActiveScene
		{
			get
			{
				if (activeScene == null)
				{
					activeScene = new LoadedScene { path = "" };
					loadedScenes.Add(activeScene);
				}
				return activeScene;
			}
		}

		internal static bool LoadScene(string name, bool single)
		{
			string path = FindRegisteredScene(name);
			if (path == null)
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return false;
			}
			if (single)
			{
				foreach (LoadedScene old in loadedScenes.ToArray())
					UnloadScene(old);
			}
			LoadedScene scene = new LoadedScene { path = path };
			loadedScenes.Add(scene);
			if (single || activeScene == null)
				activeScene = scene;
			LoadedScene outer = buildingScene;
			buildingScene = scene;
			try
			{
				sceneBuilders[path]();
			}
			finally
			{
				buildingScene = outer;
			}
			foreach (GameObject go in gameObjects.ToArray())
			{
				if (!go.destroyed && go.transform.parent == null && go.sceneOf == scene)
					go.RefreshTree();
			}
			return true;
		}

		internal static bool IsBeingBuilt(GameObject go)
		{
			return buildingScene != null && go.RootScene == buildingScene;
		}

		// A registered scene by its path or its last part (its name).
		static string FindRegisteredScene(string name)
		{
			if (sceneBuilders.ContainsKey(name))
				return name;
			foreach (string path in sceneBuilders.Keys)
			{
				if (LoadedScene.NameOf(path) == name)
					return path;
			}
			return null;
		}

		internal static LoadedScene FindLoadedScene(string name)
		{
			foreach (LoadedScene s in loadedScenes)
			{
				if (s.Matches(name))
					return s;
			}
			return null;
		}

		// Destroys the scene's root objects (with their children); another loaded scene becomes active if this one was.
		internal static void UnloadScene(LoadedScene scene)
		{
			foreach (GameObject go in gameObjects.ToArray())
			{
				if (!go.destroyed && go.transform.parent == null && go.sceneOf == scene)
					Destroy(go);
			}
			scene.loaded = false;
			loadedScenes.Remove(scene);
			if (activeScene == scene)
				activeScene = loadedScenes.Count > 0 ? loadedScenes[0] : null;
		}

		internal static Object LoadResource(string path)
		{
			if (resources.TryGetValue(path, out Object cached))
				return cached;
			if (!resourceMakers.TryGetValue(path, out Func<Object> make))
				return null;
			makingAsset++;
			try
			{
				cached = make();
			}
			finally
			{
				makingAsset--;
			}
			resources[path] = cached;
			return cached;
		}
	}
}
