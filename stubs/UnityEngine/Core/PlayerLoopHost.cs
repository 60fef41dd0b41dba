// Stand-in of Unity's engine API: the host's part of the stand-in (not Unity's API), which keeps the live objects and runs the player loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace UnityEngine
{
	public static partial class PlayerLoopHost
	{
		static readonly List<GameObject> gameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> messages = new ConcurrentDictionary<(Type, string, int), MethodInfo>();
		static bool inFrame;
		static double nextFrameAt;

		public static bool HasQuit { get; private set; }

		// Runs frames until Application.Quit was called; as in the player, SIGTERM or SIGINT quits the normal way.
		public static void Run()
		{
			using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnSignal))
			using (PosixSignalRegistration.Create(PosixSignal.SIGINT, OnSignal))
			{
				while (Frame())
				{
				}
			}
		}

		static void OnSignal(PosixSignalContext context)
		{
			context.Cancel = true;
			Application.Quit();
		}

		// Runs one frame; false once the application has quit.
		public static bool Frame()
		{
			if (HasQuit)
				return false;
			if (!Application.quitRequested)
			{
				Pace();
				Time.BeginFrame();
				Input.BeginFrame();
				inFrame = true;
				try
				{
					MonoBehaviour[] live = behaviours.ToArray();
					foreach (MonoBehaviour b in live)
					{
						if (!b.started && b.enabledSent && !b.destroyed)
						{
							b.started = true;
							b.Send("Start");
						}
					}
					Pass(live, "FixedUpdate");
					Physics.Simulate(Time.deltaTime);
					Pass(live, "Update");
					StepCoroutines();
					Pass(live, "LateUpdate");
					Pass(live, "OnGUI");
				}
				finally
				{
					inFrame = false;
					DestroyPending();
				}
			}
			if (!Application.quitRequested)
				return true;
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (!b.destroyed)
					b.Send("OnApplicationQuit");
			}
			DestroyAll();
			HasQuit = true;
			return false;
		}

		static void Pass(MonoBehaviour[] live, string message)
		{
			foreach (MonoBehaviour b in live)
			{
				if (b.Runs)
					b.Send(message);
			}
		}

		// Application.targetFrameRate > 0 spaces frame starts by 1/targetFrameRate seconds.
		static void Pace()
		{
			int target = Application.targetFrameRate;
			if (target <= 0)
				return;
			double wait = nextFrameAt - Time.Realtime;
			if (wait > 0)
				Thread.Sleep(TimeSpan.FromSeconds(wait));
			nextFrameAt = Math.Max(nextFrameAt, Time.Realtime) + 1.0 / target;
		}

		// An object made for a resource is an asset: out of every scene and of the loop.
		internal static void Register(GameObject go)
		{
			if (makingAsset > 0)
			{
				go.isAsset = true;
				return;
			}
			go.sceneOf = buildingScene ?? ActiveScene;
			gameObjects.Add(go);
		}

		internal static void Register(MonoBehaviour b)
		{
			behaviours.Add(b);
		}

		internal static GameObject FindGameObject(string name)
		{
			foreach (GameObject go in gameObjects)
			{
				if (!go.destroyed && go.name == name && go.activeInHierarchy)
					return go;
			}
			return null;
		}

		// Object.Destroy: during a frame the object goes at the frame's end, as in Unity.
		internal static void Destroy(Object obj)
		{
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			if (inFrame)
			{
				if (obj is MonoBehaviour b)
					b.destroyCalled = true;
				pendingDestroy.Add(obj);
				return;
			}
			obj.DestroyNow();
			Compact();
		}

		static void DestroyPending()
		{
			if (pendingDestroy.Count == 0)
				return;
			while (pendingDestroy.Count > 0)
			{
				Object[] now = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in now)
					o.DestroyNow();
			}
			Compact();
		}

		static void DestroyAll()
		{
			pendingDestroy.Clear();
			foreach (GameObject go in gameObjects.ToArray())
				go.DestroyNow();
			Compact();
		}

		static void Compact()
		{
			gameObjects.RemoveAll(go => go.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
		}

		// Messages are found by name and argument count, whatever their access, on the class or a base class.
		internal static void Send(MonoBehaviour target, string message, object[] args)
		{
			MethodInfo method = messages.GetOrAdd((target.GetType(), message, args.Length), key => FindMessage(key.Item1, key.Item2, key.Item3));
			if (method == null)
				return;
			try
			{
				method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		static MethodInfo FindMessage(Type type, string name, int argCount)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (m.Name == name && m.GetParameters().Length == argCount)
						return m;
				}
			}
			return null;
		}
	}
}
