/*
 * Keeps every live NPC in a dictionary keyed by identifier, creating one on the first position
 * packet for its ID and updating it on later ones. NPCManager only forwards to NPCManagerInternal.
 * Each frame UpdateVisualPositions first removes NPCs queued by a timeout, then moves all the
 * rest. Remove destroys the body, while Ragdoll only drops it from the dictionary and leaves the
 * object to physics.
 */
using System.Collections.Generic;
using Client.NPCs;
using Welremex;
using UnityEngine;

namespace NPC
{
	public static class NPCManager
	{
		public static void Release()
		{
			NPCManagerInternal.Release();
		}

		public static void UpdatePosition(ByteReader data)
		{
			NPCManagerInternal.UpdatePosition(data);
		}

		public static void UpdateVisualPositions()
		{
			NPCManagerInternal.UpdateVisualPositions();
		}

		public static void Remove(NPCIdentifier ID)
		{
			NPCManagerInternal.Remove(ID);
		}

		public static void Ragdoll(NPCIdentifier ID)
		{
			NPCManagerInternal.Ragdoll(ID);
		}
		
		public static bool Exists(NPCIdentifier ID)
		{
			return NPCManagerInternal.Exists(ID);
		}
	}

	internal static class NPCManagerInternal
	{
		#region Private Variables

		static Dictionary<NPCIdentifier, NPCBase> collection = new Dictionary<NPCIdentifier, NPCBase>(20);
		static List<NPCIdentifier> removeNextFrame = new List<NPCIdentifier>();

		#endregion internal

		internal static void Release()
		{
			foreach(var keyValuePair in collection)
			{
				keyValuePair.Value.OnDiscard();
			}

			collection = new Dictionary<NPCIdentifier, NPCBase>(20);
			removeNextFrame = new List<NPCIdentifier>();
		}

		internal static bool Exists(NPCIdentifier id)
		{
			return collection.ContainsKey(id);
		}

		internal static void UpdatePosition(ByteReader data)
		{
			// Until the type list has arrived, the packet is dropped after its type field and the
			// types are requested.
			var type =  new NPCType(data.ReadU16());

			if (!NPCType.IsReceived(type))
			{
				NPCType.RequestTypes();
				return;
			}

			var id = (NPCIdentifier)data.ReadS32();
			var position = data.ReadVector3Single();
			var rotation = new Quaternion();
			// Each component is one byte scaled to about -1..1: 0 gives -1, 127 gives 0 and 254
			// gives 1.
			rotation.x = data.ReadU8() * 0.007874016f - 1;
			rotation.y = data.ReadU8() * 0.007874016f - 1;
			rotation.z = data.ReadU8() * 0.007874016f - 1;
			rotation.w = data.ReadU8() * 0.007874016f - 1;

			if (!collection.TryGetValue(id, out NPCBase body))
			{
				// A new NPCBase already snaps to this position, so the Update below sees no
				// distance and does not snap again.
				body = new NPCBase(type, id, position);
				collection.Add(id, body);
			}

			body.Update(type, position, rotation);
		}

		internal static void UpdateVisualPositions()
		{
			// Removals run before the loop because removing entries while enumerating
			// collection.Values would throw.
			if (removeNextFrame.Count > 0)
			{
				for (int i = 0; i < removeNextFrame.Count; i++)
				{
					Remove(removeNextFrame[i]);
				}
				removeNextFrame.Clear();
			}

			double timeNow = Welremex.Time.SecondsSinceStartDouble;
			float timeDelta = UnityEngine.Time.deltaTime;
			float timeout = SavedVariables.Get.NPCUpdateTimeout;
			foreach(var value in collection.Values)
			{
				value?.UpdateVisualPosition(timeNow, timeDelta, timeout);
			}
		}

		internal static void Remove(NPCIdentifier ID)
		{
			if (collection.TryGetValue(ID, out NPCBase body))
			{
				body.OnDiscard();
				collection.Remove(ID);
			}
		}

		internal static void Ragdoll(NPCIdentifier ID)
		{
			if (collection.TryGetValue(ID, out NPCBase body))
			{
				body.OnRagdoll();
				collection.Remove(ID);
			}
		}

		internal static NPCBase GetNPCBase(NPCIdentifier id)
		{
			collection.TryGetValue(id, out NPCBase result);
			return result;
		}

		internal static void RemoveNextFrame(NPCIdentifier identifier)
		{
			removeNextFrame.Add(identifier);
		}
	}
}
