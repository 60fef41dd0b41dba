/*
 * Holds every registered settings helper through WeakReference wrappers and reloads them all at
 * once. The file cache is cleared first so each helper reparses from disk, then entries whose
 * IsAlive is false are pruned.
 */
using System.Collections.Generic;
using Welremex;

namespace General.Settings
{
	public static class VariablesTracker
	{
		public static void Add(IVariableTrackable loader)
		{
			if (loader != null)
			{
				VariablesTracker.AllVariables.Add(new WeakReference<IVariableTrackable>(loader));
			}
		}

		public static void ReloadVariables()
		{
			FileCache.Clear();
			foreach (WeakReference<IVariableTrackable> weakReference in VariablesTracker.AllVariables)
			{
				IVariableTrackable variableTrackable;
				if (weakReference.TryGetValue(out variableTrackable))
				{
					variableTrackable.ReloadSettings();
				}
			}
			VariablesTracker.AllVariables.RemoveWhere((WeakReference<IVariableTrackable> reference) => !reference.IsAlive);
		}

		private static readonly HashSet<WeakReference<IVariableTrackable>> AllVariables = new HashSet<WeakReference<IVariableTrackable>>();
	}
}
