/*
 * Shows bodies identified by NetworkID, each created on the first UpdateBytes packet for its ID
 * and kept in a static list. Later packets feed the body's BodyInterpolator, attach a name label
 * once a name for the ID has been received, and pick walking or standing from the distance between
 * the last two samples. AllExtraPolate applies the interpolation each frame and destroys bodies
 * that have stopped getting updates.
 */
using System.Collections.Generic;
using Client.NPCs;
using Welremex;
using UnityEngine;

public class NetworkBody
{
	private enum AnimationState
	{
		Standing = 0,
		Walking = 1,
	};

	private static  List<NetworkBody> BodyCollection = new List<NetworkBody>();
	private static Dictionary<NetworkID, string> Names = new Dictionary<NetworkID, string>();
	private static GameObject NetworkBodyPrefab;

	readonly GameObject usedBody;
	readonly NetworkID usedID;
	readonly Animator usedAnimator;

	/// <summary>
	/// With 0.16 as the update time, interpolation factors count in steps of 0.16 seconds.
	/// </summary>
	BodyInterpolator extraPolator = new BodyInterpolator(0.16f);

	bool hasName = false;
	private Material usedMaterial;

	NetworkBody(NPCType npcType, Vector3 position, NetworkID id, Quaternion rotation)
	{
		if (NetworkBodyPrefab == null)
		{
			NetworkBodyPrefab = Resources.Load<GameObject>("GenericBody");
		}

		// The material is the one of this body's NPC type.
		if (usedMaterial == null)
		{
			usedMaterial = NPCMaterial.Get(npcType);
		}

		GameObject temp = GameObject.Instantiate(NetworkBodyPrefab, position, rotation);
		temp.GetComponentInChildren<SkinnedMeshRenderer>(true).sharedMaterial = usedMaterial;
		usedAnimator = temp.GetComponentInChildren<Animator>(true);
		usedAnimator.runtimeAnimatorController = NPC.NPCBody.GenericController;
		usedAnimator.enabled = true;
		usedID = id;
		usedBody = temp;
		usedBody.transform.position = position;

		extraPolator.AddUpdate(position, rotation);
	}

	public static void AllExtraPolate()
	{
		int i = 0;
		double timeNow = Welremex.Time.SecondsSinceStartDouble;
		// The index advances only when nothing is removed, so RemoveAt does not skip the next
		// body.
		while (i < BodyCollection.Count)
		{
			var body = BodyCollection[i];
			float timeout = body.extraPolator.ApplyInterpolation(timeNow, body.usedBody.transform);
			const float refreshTime = 5f;

			// The returned factor is in update times, so 5 means 5 * 0.16 = 0.8 seconds since the
			// last update.
			if(timeout >= refreshTime)
			{
				GameObject.Destroy(body.usedBody);
				BodyCollection.RemoveAt(i);
				continue;
			}
			i++;
		}
	}

	public static void ProcessNames(ByteReader b)
	{
		// The payload is a run of ID and name pairs up to the end; a later name for the same ID
		// replaces the earlier one.
		while (!b.AtEnd)
		{
			AddName(new NetworkID(b), b.ReadString());
		}
	}

	public static void AddName(NetworkID id, string name)
	{
		Names[id] = name;
	}

	public static void Clear()
	{
		foreach (var netBody in BodyCollection)
		{
			GameObject.Destroy(netBody.usedBody);
		}
		BodyCollection.Clear();
	}

	public static void UpdateBytes(ByteReader data)
	{
		var type = new NPCType(data.ReadU16());
		if (!NPCType.IsReceived(type))
		{
			NPCType.RequestTypes();
			return;
		}
		var position = data.ReadVector3Single();
		position.y += 0.2f;
		var rotation = Quaternion.Euler(0, data.ReadF32(), 0);
		var id = new NetworkID(data);

		for (int i = 0; i < BodyCollection.Count; i++)
		{
			NetworkBody body = BodyCollection[i];
			if (body.usedID.Equals(id))
			{
				if (!body.hasName && Names.ContainsKey(id))
				{
					body.hasName = true;
					NetworkBodyName.AttachTo(body.usedBody, Names[id]);
				}
				body.extraPolator.AddUpdate(position, rotation);

				if(body.extraPolator.LastDifferenceMagnitude > 0.01f)
				{
					body.SetAnimation(AnimationState.Walking);
				}
				else
				{
					body.SetAnimation(AnimationState.Standing);
				}
				return;
			}
		}
		BodyCollection.Add(new NetworkBody(type, position, id, rotation));
	}

	void SetAnimation(AnimationState state)
	{
		int value = (int)state;
		if(usedAnimator.GetInteger("AnimationState") != value)
		{
			usedAnimator.SetInteger("AnimationState", value);
		}
	}
}
