// Stand-in of Unity's engine API: UnityEngine.Audio.AudioMixer and AudioMixerGroup; a mixer keeps its groups and exposed parameters, nothing is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public sealed class AudioMixer : Object
	{
		readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

		// A mixer asset: its groups by path ("Master", "Master/Effects", ...), as the asset file lists them.
		public AudioMixer(string name, params string[] groupPaths)
		{
			this.name = name;
			foreach (string path in groupPaths)
				groups.Add(new AudioMixerGroup(path));
		}

		public bool SetFloat(string name, float value)
		{
			parameters[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return parameters.TryGetValue(name, out value);
		}

		// The groups whose path contains subPath.
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			return groups.FindAll(g => g.path.Contains(subPath)).ToArray();
		}
	}

	public class AudioMixerGroup : Object
	{
		internal readonly string path;

		internal AudioMixerGroup(string path)
		{
			this.path = path;
			name = path.Substring(path.LastIndexOf('/') + 1);
		}
	}
}
