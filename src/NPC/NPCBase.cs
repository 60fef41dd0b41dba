/*
 * Pairs an NPC's current type with its NPCBody, passing network updates and discard or ragdoll
 * calls on to the body and changing the body's type only when the type value differs.
 */
using Client.NPCs;
using UnityEngine;

namespace NPC
{
	public class NPCBase
	{
		public NPCBody body;
		private NPCType type;
		private NPCIdentifier identifier;

		public NPCBase(NPCType type, NPCIdentifier id, Vector3 pos)
		{
			this.type = type;
			body = new NPCBody(type, id);
			body.SetPosition(pos, Quaternion.identity);
			identifier = id;
		}

		public void OnDiscard()
		{
			body.OnDiscard();
		}

		public void OnRagdoll()
		{
			body.OnRagdoll();
		}

		public void Update(NPCType type, Vector3 pos, Quaternion rotation)
		{
			if (this.type.Type != type.Type)
			{
				this.type = type;
				body.SetType(type);
			}

			body.SetNetworkUpdate(pos, rotation);
		}

		public void UpdateVisualPosition(double timeNow, float timeDelta, float timeOut)
		{
			float timeToUpdate = body.UpdateVisualPosition(timeNow, timeDelta);
			if (timeToUpdate > timeOut)
			{
				// Queued rather than removed directly, since the manager calls this while
				// enumerating its collection.
				NPCManagerInternal.RemoveNextFrame(identifier);
			}
		}
	}
}
