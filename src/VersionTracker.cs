using System;
using System.Collections.Generic;
using Welremex.JSON;

public static class VersionTracker
{
	public static VersionTracker.Version Current
	{
		get
		{
#if SERVER
			return VersionTrackerServer.CurrentVersion;
#else
			return VersionTrackerClient.CurrentVersion;
#endif
		}
	}

	public static void CheckVersion(string file, VersionTracker.Version currentVersion)
	{
		VersionTracker.Version version = new VersionTracker.Version(0, 0, 0);
		JSONNode rootNode;
		JSONNode versionNode;
		if (JSON.Deserialize(file, out rootNode, false) && rootNode.TryGetChild("version", out versionNode))
		{
			version = new VersionTracker.Version(versionNode);
		}
		if (version == new VersionTracker.Version(0, 0, 0))
		{
			rootNode = new JSONNode(NodeType.Object);
			rootNode.SetAs<JSONNode>("logs", new JSONNode(NodeType.Array));
		}
		if (VersionTracker.RunUpdater(rootNode["logs"], version, currentVersion))
		{
			rootNode.SetAs<JSONNode>("version", currentVersion.ToJSON());
			JSON.Serialize(file, rootNode, 2);
		}
		VersionTracker.versionUpdaters.Clear();
	}

	private static bool RunUpdater(JSONNode logs, VersionTracker.Version previous, VersionTracker.Version currentVersion)
	{
		bool result = false;
		if (currentVersion < previous)
		{
			logs.AddToArray(new JSONNode(NodeType.Object).SetAs<string>(string.Format("Went backwards with updates; not supported! Version was {0}, now {1}", previous, currentVersion)));
			return true;
		}
		while (previous != currentVersion)
		{
			result = true;
			VersionTracker.VersionUpdater versionUpdater;
			if (VersionTracker.versionUpdaters.TryGetValue(previous, out versionUpdater))
			{
				logs.AddToArray(new JSONNode(NodeType.Object).SetAs<string>(string.Format("Running updater from {0} to {1}. Want to go to {2}", versionUpdater.SourceVersion, versionUpdater.GoalVersion, currentVersion)));
				if (versionUpdater.Update != null)
				{
					versionUpdater.Update(logs);
				}
				previous = versionUpdater.GoalVersion;
			}
			else
			{
				logs.AddToArray(new JSONNode(NodeType.Object).SetAs<string>(string.Format("No updater to go from {0} to {1}", previous, currentVersion)));
				return result;
			}
		}
		return result;
	}

	public static void RegisterUpdater(VersionTracker.Version source, VersionTracker.Version result, Action<JSONNode> update = null)
	{
		VersionTracker.VersionUpdater versionUpdater;
		if (VersionTracker.versionUpdaters.TryGetValue(source, out versionUpdater))
		{
			if (result > versionUpdater.GoalVersion)
			{
				versionUpdater.GoalVersion = result;
				versionUpdater.Update = update;
			}
		}
		else
		{
			versionUpdater.SourceVersion = source;
			versionUpdater.GoalVersion = result;
			versionUpdater.Update = update;
		}
		VersionTracker.versionUpdaters[source] = versionUpdater;
	}

	private static Dictionary<VersionTracker.Version, VersionTracker.VersionUpdater> versionUpdaters = new Dictionary<VersionTracker.Version, VersionTracker.VersionUpdater>();

	public struct Version : IEquatable<VersionTracker.Version>
	{
		public Version(int major, int minor, int build)
		{
			this.Major = major;
			this.Minor = minor;
			this.Build = build;
		}

		public Version(JSONNode node)
		{
			this.Major = node.GetAs<int>("Major");
			this.Minor = node.GetAs<int>("Minor");
			this.Build = node.GetAs<int>("Build");
		}

		public Version(string version)
		{
			string[] parts = version.Split(VersionTracker.Version.versionSplits, StringSplitOptions.RemoveEmptyEntries);
			this.Major = int.Parse(parts[0]);
			this.Minor = int.Parse(parts[1]);
			this.Build = int.Parse(parts[2]);
		}

		public override string ToString()
		{
			return string.Format("{0}.{1}.{2}", this.Major, this.Minor, this.Build);
		}

		public JSONNode ToJSON()
		{
			return new JSONNode(NodeType.Object).SetAs<int>("Major", this.Major).SetAs<int>("Minor", this.Minor).SetAs<int>("Build", this.Build);
		}

		public static bool operator ==(VersionTracker.Version a, VersionTracker.Version b)
		{
			return a.Major == b.Major && a.Minor == b.Minor && a.Build == b.Build;
		}

		public bool Is(int major, int minor, int build)
		{
			return this.Major == major && this.Minor == minor && this.Build == build;
		}

		public static bool operator >(VersionTracker.Version a, VersionTracker.Version b)
		{
			if (a.Major > b.Major)
			{
				return true;
			}
			if (a.Major < b.Major)
			{
				return false;
			}
			if (a.Minor > b.Minor)
			{
				return true;
			}
			if (a.Minor < b.Minor)
			{
				return false;
			}
			return a.Build > b.Build;
		}

		public static bool operator !=(VersionTracker.Version a, VersionTracker.Version b)
		{
			return !(a == b);
		}

		public static bool operator >=(VersionTracker.Version a, VersionTracker.Version b)
		{
			return a > b || a == b;
		}

		public static bool operator <=(VersionTracker.Version a, VersionTracker.Version b)
		{
			return !(a > b);
		}

		public static bool operator <(VersionTracker.Version a, VersionTracker.Version b)
		{
			return a != b && !(a > b);
		}

		public override bool Equals(object obj)
		{
			return obj is VersionTracker.Version && this.Equals((VersionTracker.Version)obj);
		}

		public bool Equals(VersionTracker.Version v)
		{
			return this == v;
		}

		public override int GetHashCode()
		{
			return unchecked(402653189 * this.Major ^ 805306457 * this.Minor ^ 201326611 * this.Build);
		}

		public int Major;

		public int Minor;

		public int Build;

		private static char[] versionSplits = new char[]
		{
			'.'
		};
	}

	private struct VersionUpdater
	{
		public VersionTracker.Version SourceVersion;

		public VersionTracker.Version GoalVersion;

		public Action<JSONNode> Update;
	}
}
