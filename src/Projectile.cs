using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Projectiles live on a shared parent, and the static list below lets OnShift move every flying
/// one when the floating origin shifts; once a projectile sticks or is destroyed, it leaves that
/// list.
/// </summary>
[ModLoader.ModManager]
public class Projectile : MonoBehaviour {
	/// <summary>should never be set directly, use New instead</summary>
	ProjectileType projectileType;
	/// <summary>should never be set directly, use New instead</summary>
	Transform _transform;
	/// <summary>should never be set directly, use New instead</summary>
	Rigidbody _rigidbody;

	/// <summary>upkeep</summary>
	bool isDestroyed = false;

	static Transform projectileParent = null;

	static Mesh meshArrow = null;
	static Mesh meshCrossbowBolt = null;
	static Mesh meshSlingBullet = null;
	static Mesh meshLeadBullet = null;
	static Material meshMaterial = null;

	//having a list out here makes it possible to check them all in the mover (so that the projectiles will be moved along with character movement in the same frame instead of later)
	static List<Transform> transformsToMove = new List<Transform>();

	void Update() {
		//check if we hit the ground
		bool isSolid;
		// The local position is in shifted (fake) space, so it is turned back into real world
		// coordinates before the voxel lookup; the float-to-int conversion picks the block the tip
		// is in.
		if (Data.World.TryIsSolid(new Welremex.Vector3Int(FloatingOrigin.FakeToReal(_transform.localPosition)), out isSolid)) {
			if (isSolid) OnHitTerrain(this);
		} else
			OnHitTerrain(this); //assume we hit something when the chunk doesn't exist

		//if the projectile is still moving, then change its rotation to face that way
		if (_rigidbody.velocity != Vector3.zero) _transform.localRotation = Quaternion.LookRotation(_rigidbody.velocity, Vector3.up);
	}

	void OnCollisionEnter(Collision collision) {
		// Several collision callbacks can arrive in one physics step; after the first hit has been
		// handled, the rest are ignored.
		if (isDestroyed) return;
		
		// Characters are found by their GameObject name, "NPCID:" followed by the numeric id; the
		// 6 removed characters are exactly that prefix. A name that does not parse makes int.Parse
		// throw before anything is changed.
		if (collision.gameObject.name.StartsWith("NPCID:") ) {
			NPC.NPCIdentifier npcID = (NPC.NPCIdentifier)int.Parse(collision.gameObject.name.Remove(0, 6));

			// Set the flag and leave the move list before the parent changes, because from now on
			// the projectile moves with the body and not with the origin shift.
			isDestroyed = true;
			transformsToMove.Remove(_transform);

			// Pulls the projectile back along the hit direction by 30% of one fixed step of
			// travel, so it looks stuck in the surface rather than sunk too deep.
			_transform.localPosition -= collision.relativeVelocity * Time.fixedDeltaTime * 0.3f; //resist hitting into the body

			//send it to server, so that other clients can show this too
			using (Welremex.ByteBuilder b = Welremex.ByteBuilder.Get()) {
				// Message layout: message id, projectile type as one byte, then the NPC id. The
				// server relays it so other clients can show the same stuck projectile.
				b.Write((ushort)General.Networking.ServerMessageType.ProjectileHit);
				b.Write((byte)projectileType);
				b.Write(npcID.ID);
				ClientWrapper.Send(b.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}

			try {
				NPC.NPCBody npcBody = npcID.GetNPC().body;
				// The list is created lazily; the ragdoll code uses it to carry attached
				// projectiles along.
				if (npcBody.ChildsToMoveOnRagdoll == null) npcBody.ChildsToMoveOnRagdoll = new List<Transform>();
				npcBody.ChildsToMoveOnRagdoll.Add(_transform);
				
				//make it a child of the entity
				_transform.SetParent(npcBody.GetTransform(), true);
				//destroy the rigidbody, collider and script, that saves us from a lot of hassle (except for when the NPC dies or is deleted, in which case we'll have to do some work)
				Destroy(gameObject.GetComponent<Rigidbody>());
				Destroy(gameObject.GetComponent<BoxCollider>());
				// The whole component is destroyed instead of calling Destroy(this); after this
				// call, Update and collision handling stop for this object.
				Destroy(gameObject.GetComponent<Projectile>()); //seems 'this' cannot be destroyed…
			} catch (System.Exception e) {
				Welremex.Log.WriteException("Exception in handling projectile-sticking:", e);
				// Any failure while attaching drops the projectile completely, so a half-attached
				// object never keeps flying.
				Destroy(gameObject); //if something went wrong at this point, destroy the projectile
			}
		}
	}

	public static void New(ProjectileType type, Vector3 start, Vector3 forceDir) {
		// All meshes, the material and the parent load together, so a null arrow mesh means "not
		// initialised"; Clear resets that check when the main menu loads.
		if (meshArrow == null) {
			Rendering.TryGetMesh(ItemTypes.IndexLookup.GetIndex("projectile_arrow"), out meshArrow)					;
			Rendering.TryGetMesh(ItemTypes.IndexLookup.GetIndex("projectile_crossbowbolt"), out meshCrossbowBolt)	;
			Rendering.TryGetMesh(ItemTypes.IndexLookup.GetIndex("projectile_slingbullet"), out meshSlingBullet)		;
			Rendering.TryGetMesh(ItemTypes.IndexLookup.GetIndex("projectile_leadbullet"), out meshLeadBullet)		;

			meshMaterial = WorldRenderer.GetMeshMaterial(false, false);

			projectileParent = new GameObject("projectileparent").transform;
		}

		//the new transform
		GameObject newObj = new GameObject("projectile", new System.Type[]{typeof(MeshFilter), typeof(MeshRenderer), typeof(Projectile), typeof(BoxCollider), typeof(Rigidbody)});
		Transform t = newObj.transform;
		t.SetParent(projectileParent);
		t.position = start;
		// Facing along forceDir makes the collider's long local Z axis line up with the flight
		// path.
		t.LookAt(start + forceDir);

		transformsToMove.Add(t);

		//renderer
		MeshFilter meshFilter = newObj.GetComponent<MeshFilter>();
		MeshRenderer meshRenderer = newObj.GetComponent<MeshRenderer>();
		meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
		meshRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.Object;
		meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.BlendProbesAndSkybox;
		meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
		meshRenderer.sharedMaterial = meshMaterial;

		//rigidbody
		Rigidbody rigidBody = newObj.GetComponent<Rigidbody>();
		rigidBody.angularDrag	= 0.05f;
		rigidBody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic; //high quality, prevent tunneling at all cost
		rigidBody.drag = 0;
		rigidBody.interpolation = RigidbodyInterpolation.Interpolate; //smoothen the positions as meshmovement is slower than physics
		rigidBody.mass = 0.1f;
		// forceDir is used as the starting velocity as it stands, so its length sets the speed.
		rigidBody.velocity = forceDir;

		//box collider
		BoxCollider boxCollider = newObj.GetComponent<BoxCollider>();

		//script
		Projectile script = newObj.GetComponent<Projectile>();
		script.projectileType = type;
		script._transform = t;
		script._rigidbody = rigidBody;

		//set mesh and collider size
		switch (type) {
		case ProjectileType.Arrow:
			meshFilter.mesh			= meshArrow;
			// Arrow and bolt boxes are long on Z to match their shafts; the bullets use small
			// cubes.
			boxCollider.center		= new Vector3(0.000600002334f, 0.0001f, 0.0132868504f);
			boxCollider.size		= new Vector3(0.0294733658f, 0.0386201441f, 0.838916361f);
			break;
		case ProjectileType.Crossbow:
			meshFilter.mesh			= meshCrossbowBolt;
			boxCollider.center = new Vector3(0,0,0.019100000f);
			boxCollider.size = new Vector3(0.029500000f, 0.029500000f, 0.52100000f);
			break;
		case ProjectileType.Matchlock:
			meshFilter.mesh			= meshLeadBullet;
			boxCollider.center = new Vector3(0f, 0f, 0f);
			boxCollider.size = new Vector3(0.030000000f, 0.030000000f, 0.030000000f);
			break;
		case ProjectileType.Sling:
			meshFilter.mesh			= meshSlingBullet;
			boxCollider.center = new Vector3(0f, 0f, 0f);
			boxCollider.size = new Vector3(0.060000000f, 0.060000000f, 0.06f);
			break;
		}
	}

	/// <summary>
	/// Flags the projectile as destroyed and removes it from the move list first, so a late
	/// collision or origin shift in the same frame leaves it alone.
	/// </summary>
	static void OnHitTerrain(Projectile proj) {
		transformsToMove.Remove(proj._transform);
		proj.isDestroyed = true;
		AudioManager.Play(FloatingOrigin.FakeToReal(proj._transform.localPosition), "arrowImpact", 1f);
		Destroy(proj.gameObject);
	}

	/// <summary>
	/// The origin moving by +shift means every free projectile must move by -shift to stay in the
	/// same real place.
	/// </summary>
	[ModLoader.ModCallback(ModLoader.EModCallbackType.OnOriginShift, "welremex.client.projectilesshift")]
	static void OnShift(Welremex.Vector3Int shift) {
		Vector3 f = -shift.Vector;
		// The index only advances when nothing is removed, so entries that Unity has destroyed
		// (and that compare equal to null) are purged in the same pass.
		for (int i = 0; i < transformsToMove.Count;)
			if (transformsToMove[i] == null) //destroyed projectiles
				transformsToMove.RemoveAt(i);
			else {
				Welremex.Log.Write("Pos fake was " + transformsToMove[i].position);
				transformsToMove[i++].position += f;
				Welremex.Log.Write("Pos fake is " + transformsToMove[i-1].position);
			}

	}

	/// <summary>
	/// Only projectileParent and meshArrow are reset; New reloads every mesh, because it checks
	/// only meshArrow.
	/// </summary>
	[ModLoader.ModCallback(ModLoader.EModCallbackType.OnMainMenuLoaded, "welremex.client.resetprojectiles")]
	static void Clear() {
		projectileParent = null;
		meshArrow = null;
	}
}
