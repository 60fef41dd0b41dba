/*
 * Collects static methods marked ModCallback from every type marked ModManager in the loaded
 * assemblies and groups them by callback type. Each group is ordered so that DependsOn and
 * ProvidesFor are honoured. Initialize must run before any TriggerCallbacks; until then the table
 * is empty and nothing is called. Triggering walks the stored order and calls each method through
 * reflection, logging exceptions so that one failing callback never stops the rest.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Welremex;

/// <summary>
/// Finds the [ModManager] types of the loaded assemblies and calls their [ModCallback] methods,
/// each callback type in the order that DependsOn/ProvidesFor ask for.
/// </summary>
public static partial class ModLoader
{
	/// <summary>
	/// Maps each callback type to its methods in run order; the whole map is replaced at the end of
	/// Initialize.
	/// </summary>
	private static Dictionary<EModCallbackType, List<MethodInfo>> callbacks = new Dictionary<EModCallbackType, List<MethodInfo>>();

	public static void Initialize()
	{
		Dictionary<EModCallbackType, List<Callback>> found = new Dictionary<EModCallbackType, List<Callback>>();
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				// An assembly whose types partly fail to load still contributes the types that did
				// load; the failed ones come back as null and are dropped.
				types = Array.FindAll(e.Types, (Type t) => t != null);
			}
			foreach (Type type in types)
			{
				// The attribute is not looked up on base classes, so a type that only inherits
				// from a ModManager type is skipped.
				if (!type.IsDefined(typeof(ModManagerAttribute), false))
				{
					continue;
				}
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// A method with several ModCallback attributes is registered once per
					// attribute, and its DependsOn and ProvidesFor ids apply to each of those
					// entries.
					foreach (ModCallbackAttribute attribute in method.GetCustomAttributes<ModCallbackAttribute>(false))
					{
						Callback callback = new Callback();
						callback.method = method;
						callback.id = attribute.id;
						callback.dependsOn = new List<string>();
						foreach (ModCallbackDependsOnAttribute dependsOn in method.GetCustomAttributes<ModCallbackDependsOnAttribute>(false))
						{
							callback.dependsOn.Add(dependsOn.id);
						}
						callback.providesFor = new List<string>();
						foreach (ModCallbackProvidesForAttribute providesFor in method.GetCustomAttributes<ModCallbackProvidesForAttribute>(false))
						{
							callback.providesFor.Add(providesFor.id);
						}
						List<Callback> list;
						if (!found.TryGetValue(attribute.type, out list))
						{
							list = new List<Callback>();
							found[attribute.type] = list;
						}
						list.Add(callback);
					}
				}
			}
		}
		Dictionary<EModCallbackType, List<MethodInfo>> sorted = new Dictionary<EModCallbackType, List<MethodInfo>>();
		foreach (KeyValuePair<EModCallbackType, List<Callback>> pair in found)
		{
			sorted[pair.Key] = Sort(pair.Key, pair.Value);
		}
		callbacks = sorted;
		Log.Write("Loaded {0} mod callback types", sorted.Count);
	}

	private static List<MethodInfo> Sort(EModCallbackType type, List<Callback> list)
	{
		// Sorting by id first makes the result independent of the order in which reflection found
		// the methods; the visit below only reorders where an edge demands it.
		list.Sort((Callback a, Callback b) => string.CompareOrdinal(a.id, b.id));
		// a callback runs after every callback it depends on, and before every callback it provides for
		Dictionary<Callback, List<Callback>> after = new Dictionary<Callback, List<Callback>>();
		foreach (Callback callback in list)
		{
			after[callback] = new List<Callback>();
		}
		// Both relations become edges in one map: if A depends on C and D provides for A, after[A]
		// holds C and D. Ids match only within the same callback type, and every callback sharing
		// an id is taken.
		foreach (Callback callback in list)
		{
			foreach (string id in callback.dependsOn)
			{
				List<Callback> providers = list.FindAll((Callback c) => c.id == id);
				// A missing dependency only produces a warning and the callback still runs; a
				// ProvidesFor id that matches nothing is ignored silently.
				if (providers.Count == 0)
				{
					Log.WriteWarning("Callback {0} ({1}) depends on {2}, which is not found", callback.id, type, id);
				}
				after[callback].AddRange(providers);
			}
			foreach (string id in callback.providesFor)
			{
				foreach (Callback user in list.FindAll((Callback c) => c.id == id))
				{
					after[user].Add(callback);
				}
			}
		}
		List<MethodInfo> result = new List<MethodInfo>(list.Count);
		HashSet<Callback> done = new HashSet<Callback>();
		HashSet<Callback> visiting = new HashSet<Callback>();
		// The depth-first visit adds each callback after everything in its after list, so for A
		// above, C and D come out before A.
		foreach (Callback callback in list)
		{
			Visit(callback, after, done, visiting, result);
		}
		return result;
	}

	private static void Visit(Callback callback, Dictionary<Callback, List<Callback>> after, HashSet<Callback> done, HashSet<Callback> visiting, List<MethodInfo> result)
	{
		if (done.Contains(callback))
		{
			return;
		}
		if (!visiting.Add(callback))
		{
			// The callback that closes the cycle is not added here but when its own outer visit
			// finishes, so every callback still appears exactly once and the cycle is broken at
			// this point.
			Log.WriteError("Circular callback order at {0}", callback.id);
			return;
		}
		foreach (Callback before in after[callback])
		{
			Visit(before, after, done, visiting, result);
		}
		visiting.Remove(callback);
		done.Add(callback);
		result.Add(callback.method);
	}

	public static void TriggerCallbacks(EModCallbackType type, params object[] args)
	{
		List<MethodInfo> list;
		if (!callbacks.TryGetValue(type, out list))
		{
			return;
		}
		for (int i = 0; i < list.Count; i++)
		{
			Invoke(list[i], args);
		}
	}

	public static void TriggerCallbacks<T1>(EModCallbackType type, T1 arg1)
	{
		TriggerCallbacks(type, new object[] { arg1 });
	}

	public static void TriggerCallbacks<T1, T2>(EModCallbackType type, T1 arg1, T2 arg2)
	{
		TriggerCallbacks(type, new object[] { arg1, arg2 });
	}

	public static bool TriggerCallbacksWhileTrue<T>(EModCallbackType type, T data)
	{
		List<MethodInfo> list;
		if (!callbacks.TryGetValue(type, out list))
		{
			return true;
		}
		object[] args = new object[] { data };
		for (int i = 0; i < list.Count; i++)
		{
			object result = Invoke(list[i], args);
			// Only an explicit false stops the chain; void methods, non-bool results and callbacks
			// that threw (null from Invoke) all count as true.
			if (result is bool && !(bool)result)
			{
				return false;
			}
		}
		return true;
	}

	private static object Invoke(MethodInfo method, object[] args)
	{
		try
		{
			// Static methods are invoked with a null target; if the argument count does not match
			// the method's parameters, the call fails and the second catch logs it.
			return method.Invoke(null, args);
		}
		catch (TargetInvocationException e)
		{
			// TargetInvocationException wraps an exception thrown inside the callback, so the
			// inner exception is the one logged.
			Log.WriteException(string.Format("Exception in callback {0}.{1}: ", method.DeclaringType.FullName, method.Name), e.InnerException);
		}
		catch (Exception e)
		{
			Log.WriteException(string.Format("Failed to call callback {0}.{1}: ", method.DeclaringType.FullName, method.Name), e);
		}
		return null;
	}

	public static string RedirectFile(string file)
	{
		return file;
	}

	private class Callback
	{
		public MethodInfo method;

		public string id;

		public List<string> dependsOn;

		public List<string> providesFor;
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class ModManagerAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class ModCallbackAttribute : Attribute
	{
		public ModCallbackAttribute(EModCallbackType type, string id)
		{
			this.type = type;
			this.id = id;
		}

		public EModCallbackType type;

		public string id;
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class ModCallbackDependsOnAttribute : Attribute
	{
		public ModCallbackDependsOnAttribute(string id)
		{
			this.id = id;
		}

		public string id;
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class ModCallbackProvidesForAttribute : Attribute
	{
		public ModCallbackProvidesForAttribute(string id)
		{
			this.id = id;
		}

		public string id;
	}

	public enum EModCallbackType
	{
		AfterAddingBaseTypes,
		AfterItemTypesDefined,
		AfterNetworkSetup,
		AfterSelectedWorld,
		AfterStartup,
		AfterWorldLoad,
		OnAddResearchables,
		OnApplicationFocus,
		OnApplicationPause,
		OnAutoSaveWorld,
		OnConnectionScreenDone,
		OnFixedUpdate,
		OnGUI,
		OnItemTypeRegistered,
		OnLateUpdate,
		OnLoadingPlayer,
		OnMainMenuLoaded,
		OnNPCRecruited,
		OnOriginShift,
		OnPlayerClicked,
		OnPlayerConnectedEarly,
		OnPlayerConnectedLate,
		OnPlayerDeath,
		OnPlayerDisconnected,
		OnPlayerHit,
		OnPlayerMoved,
		OnPlayerRespawn,
		OnQuit,
		OnQuitEarly,
		OnQuitLate,
		OnSavingPlayer,
		OnTryChangeBlockUser,
		OnTryChangeBlockUserRequest,
		OnUpdate,
		OnUpdateEnd,
		OnUpdateStart
	}
}
