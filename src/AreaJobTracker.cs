/*
 * Keeps a registry of area job definitions and every registered area job, indexing each job both
 * by its owner and by every region its bounds span, so overlap and point lookups only scan nearby
 * jobs. Jobs enter through CreateNewAreaJob or RegisterAreaJob, which refuses any job that
 * intersects one already tracked. They leave through RemoveJob, which clears both indexes and then
 * calls the job's OnRemove. Load and Save run as mod callbacks: Load drives the definitions'
 * two-phase loading, and Save saves each tracked job and then calls each definition's
 * FinishSaving. SendData streams a player's job bounds to that client.
 */
using System;
using System.Collections.Generic;
using static ModLoader;
using static ModLoader.Helpers;
using Welremex;
using Welremex.JSON;
using Welremex.Threading;

[ModManager]
public static class AreaJobTracker
{
    /// <summary>
    /// Returns the list field itself, so adding to it directly has the same effect as
    /// RegisterAreaJobDefinition.
    /// </summary>
    public static List<IAreaJobDefinition> RegisteredAreaJobDefinitions { get { return registeredAreaJobDefinitions; } }

    public static void RegisterAreaJobDefinition(IAreaJobDefinition definition)
    {
		AreaJobTracker.registeredAreaJobDefinitions.Add (definition);
    }

	public static void CreateNewAreaJob(string identifier, Players.Player player, Vector3Int min, Vector3Int max)
	{
		// The first definition whose Identifier matches is used; if none matches, an error is
		// logged and nothing is created.
		for (int i = 0; i < AreaJobTracker.registeredAreaJobDefinitions.Count; i++)
		{
			if (AreaJobTracker.registeredAreaJobDefinitions[i].Identifier == identifier)
			{
				IAreaJob job = AreaJobTracker.registeredAreaJobDefinitions[i].CreateAreaJob(player, min, max, 0);
				// A refused job still gets OnRemove so it can undo its own setup; the null check
				// is needed because RegisterAreaJob also returns false for a null job.
				if (!AreaJobTracker.RegisterAreaJob(job) && job != null)
				{
					job.OnRemove();
				}
				return;
			}
		}
		Log.WriteError("Unregistered area job definition: {0}", identifier);
	}

	public static bool RegisterAreaJob(IAreaJob job)
	{

		if (job == null)
			return false;

		Vector3Int min = job.Minimum;
		Vector3Int max = job.Maximum;

		// Any intersection with a tracked job rejects the new one, so tracked areas never overlap
		// as long as every job enters through this method.
		if (AreaJobTracker.ExistingAreaAt(min, max))
		{
			Log.WriteWarning("Discarded area from {0} to {1}, overlaps with existing", min, max);
			return false;
		}

		Players.Player player = job.Owner;


		// The owner's list is created on that owner's first job and is not dropped when RemoveJob
		// empties it.
		List<IAreaJob> list;
		if (!AreaJobTracker.playerTrackedJobs.TryGetValue (player, out list)) 
		{
			list = new List<IAreaJob>();
			AreaJobTracker.playerTrackedJobs[player] = list;
		}

		list.Add (job);

		// Region indexing comes after the overlap check, since that check reads the same region
		// map.
		AreaJobTracker.AddJobToGlobalRegionHelper (job);

		return true;
	}

	public static bool ExistingAreaAt(Vector3Int min, Vector3Int max)
	{
		IAreaJob job;
		return AreaJobTracker.ExistingAreaAt (min, max, out job);
	}

	public static bool ExistingAreaAt(Vector3Int min, Vector3Int max, out IAreaJob foundJob)
	{
		BoundsInt inputBounds = new BoundsInt(min, max);
	
		Vector3Int minRegion = min.ToRegion ();
		Vector3Int maxRegion = max.ToRegion ();
		// Walks region keys from min's region to max's region in strides of regionSize, the same
		// keys AddJobToGlobalRegionHelper writes. A job spanning several regions can be met more
		// than once, which is harmless because the first intersection returns.
		for (int x = minRegion.x; x <= maxRegion.x; x += Vector3Int.regionSize.x)
		{
			for (int y = minRegion.y; y <= maxRegion.y; y += Vector3Int.regionSize.y)
			{
				for (int z = minRegion.z; z <= maxRegion.z; z += Vector3Int.regionSize.z)
				{
					Vector3Int region = new Vector3Int(x, y, z);
					List<IAreaJob> work;
					if (AreaJobTracker.globalTrackedJobs.TryGetValue (region, out work))
					{
						for (int i = 0; i < work.Count; i++)
						{
							BoundsInt areaBounds = new BoundsInt(work[i].Minimum, work[i].Maximum);
							if (BoundsInt.Intersects(inputBounds, areaBounds)) 
							{
								foundJob = work[i];
								return true;
							}
						}
					}
				}
			}
		}
		foundJob = null;
		return false;
	}

	public static bool ExistingAreaAt(Vector3Int pos, out IAreaJob foundJob)
	{
		// One region suffices because every job is listed under each region its bounds touch, so
		// any job containing pos is listed under pos's region.
		Vector3Int region = pos.ToRegion();

		List<IAreaJob> work;
		if (AreaJobTracker.globalTrackedJobs.TryGetValue(region, out work))
		{
			for (int i = 0; i < work.Count; i++)
			{
				if (new BoundsInt(work[i].Minimum, work[i].Maximum).Contains(pos))
				{
					foundJob = work[i];
					return true;
				}
			}
		}
		foundJob = null;
		return false;
	}

	public static void RemoveJob(IAreaJob job)
	{
		Vector3Int minRegion = job.Minimum.ToRegion ();
		Vector3Int maxRegion = job.Maximum.ToRegion ();
		for (int x = minRegion.x; x <= maxRegion.x; x += Vector3Int.regionSize.x)
		{
			for (int y = minRegion.y; y <= maxRegion.y; y += Vector3Int.regionSize.y)
			{
				for (int z = minRegion.z; z <= maxRegion.z; z += Vector3Int.regionSize.z)
				{
					Vector3Int region = new Vector3Int(x, y, z);
					List<IAreaJob> work;
					if (AreaJobTracker.globalTrackedJobs.TryGetValue (region, out work))
					{
						// Each region the job spans should hold it; a missing list or entry is
						// logged once per region, and removal carries on.
						if (!work.Remove (job))
						{
							Log.WriteError("Unexpected removal of job that was untracked ({0} -> {1})", job.Minimum, job.Maximum);
						}
					}
					else
					{
						Log.WriteError("Unexpected removal of job that was untracked ({0} -> {1})", job.Minimum, job.Maximum);
					}
				}
			}
		}
		if (AreaJobTracker.playerTrackedJobs.TryGetValue (job.Owner, out List<IAreaJob> ownerJobs)) ownerJobs.Remove (job);
		// OnRemove runs only after the job is out of both indexes.
		job.OnRemove ();
	}

	public static void RemoveJobAt(Vector3Int min, Vector3Int max)
	{
        // Only the job containing min is looked up and removed.
        RemoveJobAt(min);
	}

    public static void RemoveJobAt(Vector3Int position)
    {
        IAreaJob foundJob;
        if (ExistingAreaAt(position, out foundJob))
        {
            AreaJobTracker.RemoveJob(foundJob);
        }
    }

	static void AddJobToGlobalRegionHelper(IAreaJob job)
	{
		Vector3Int minRegion = job.Minimum.ToRegion ();
		Vector3Int maxRegion = job.Maximum.ToRegion ();
		for (int x = minRegion.x; x <= maxRegion.x; x += Vector3Int.regionSize.x)
		{
			for (int y = minRegion.y; y <= maxRegion.y; y += Vector3Int.regionSize.y)
			{
				for (int z = minRegion.z; z <= maxRegion.z; z += Vector3Int.regionSize.z)
				{
					Vector3Int region = new Vector3Int(x, y, z);
					List<IAreaJob> work;
					if (!AreaJobTracker.globalTrackedJobs.TryGetValue(region, out work))
					{
						// The new list is stored in the map before the job is added to it.
						AreaJobTracker.globalTrackedJobs[region] = work = new List<IAreaJob> ();
					}
					work.Add(job);
				}
			}
		}
	}

	/// <summary>
	/// Runs after item types are defined and after the NPC load callback. Every definition's
	/// StartLoading finishes before any FinishLoading starts, and each call's exception is logged
	/// without stopping the rest.
	/// </summary>
	[ModCallback (ModLoader.EModCallbackType.AfterItemTypesDefined, "welremex.server.loadareajobs")]
	[ModCallbackDependsOn ("welremex.server.loadnpcs")]
	static void Load ()
	{
		foreach (IAreaJobDefinition definition in AreaJobTracker.registeredAreaJobDefinitions) 
		{			
			try
			{
				definition.StartLoading();
			}
			catch (Exception ex)
			{
				Log.WriteException(ex);
			}
		}
		foreach (IAreaJobDefinition definition in AreaJobTracker.registeredAreaJobDefinitions) 
		{
			try
			{
				definition.FinishLoading();
			}
			catch (Exception ex)
			{
				Log.WriteException(ex);
			}
		}
	}

	[ModCallback (ModLoader.EModCallbackType.OnQuit, "welremex.server.saveareajobs")]
	[ModCallback (ModLoader.EModCallbackType.OnAutoSaveWorld, "welremex.server.autosaveareajobs")]
	static void Save ()
	{
        // Without a world name, both quit and autosave skip saving entirely.
        if (ServerManager.WorldName == null)
        {
            return;
        }
		try
		{
			foreach (KeyValuePair<Players.Player, List<IAreaJob>> kvp in AreaJobTracker.playerTrackedJobs) 
			{
				Players.Player player = kvp.Key;
				List<IAreaJob> list = kvp.Value;
				// Each job saves inside its own try, so a failing job keeps neither the other jobs
				// nor the definitions' FinishSaving from running.
				for (int i = 0; i < list.Count; i++)
				{
					try
					{
						list[i].SaveAreaJob();
					}
					catch (Exception ex)
					{
						Log.WriteException(ex);
					}
				}
			}
            for (int i = 0; i < registeredAreaJobDefinitions.Count; i++)
            {
                try
                {
                    registeredAreaJobDefinitions[i].FinishSaving();
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex);
                }
            }
		}
		catch (Exception exception)
		{
			Log.WriteException("Exception in saving all area jobs:", exception);
		}
	}

    public static void SendData(Players.Player goal)
    {
        List<IAreaJob> list;
        if (AreaJobTracker.playerTrackedJobs.TryGetValue(goal, out list))
        {
            if (list.Count > 0)
            {
                using (ByteBuilder bytes = ByteBuilder.Get())
                {
					// Packet layout: the message type, then for each job a 1 byte followed by
					// Minimum and Maximum, ending with a 0 byte. A player with no jobs gets no
					// packet.
					bytes.Write((ushort)General.Networking.ClientMessageType.ReceiveAreaData);
                    for (int i = 0; i < list.Count; i++)
                    {
                        bytes.Write((byte)1);
                        bytes.Write(list[i].Minimum);
                        bytes.Write(list[i].Maximum);
                    }
                    //0 = send done
                    bytes.Write((byte)0);
                    NetworkWrapper.Send(bytes.ToArray(), goal, NetworkMessageReliability.ReliableWithBuffering);
                }
            }
        }
    }
    static List<IAreaJobDefinition> registeredAreaJobDefinitions = new List<IAreaJobDefinition>();
    /// <summary>
    /// Maps each owner to that owner's jobs in registration order; Save and SendData iterate it.
    /// </summary>
    static Dictionary<Players.Player, List<IAreaJob>> playerTrackedJobs = new Dictionary<Players.Player, List<IAreaJob>>();
    /// <summary>
    /// Maps a region key to every job whose bounds span that region, so a job appears once per
    /// spanned region.
    /// </summary>
    static Dictionary<Vector3Int, List<IAreaJob>> globalTrackedJobs = new Dictionary<Vector3Int, List<IAreaJob>>();
}
