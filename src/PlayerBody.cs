/*
 * Simulates the local player's body each frame. A controller passes a BodyInputs snapshot to Move,
 * which either moves the transform directly (when flying or inside a solid block) or adds
 * acceleration to a velocity. Update then applies gravity, drag and swept-box voxel collision to
 * that velocity. The transform holds floating-origin "fake" coordinates, which are converted to
 * real coordinates for voxel queries, audio and network messages. A static instance set in Start
 * backs the static accessors, and the null-checked ones return defaults until then. About every
 * 0.16 seconds the real position and camera yaw go to the server; damage and death are reported to
 * it, and health comes back through SetHealth.
 */
using System;
using System.Collections.Generic;
using BlockTypes.Builtin;
using ColonySurvival.Client;
using ColonySurvival.Client.Scenes;
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using ColonySurvival.Client.UI.Ingame;
using General.Networking;
using static ModLoader;
using Welremex;
using Shared;
using UnityEngine;
using Math = System.Math;
using Time = UnityEngine.Time;
using Vector3Int = Welremex.Vector3Int;

[ModManager]
public class PlayerBody : MonoBehaviour {
    /// <summary>
    /// One frame's movement intent plus the camera axes it is relative to.
    /// </summary>
    public struct BodyInputs {
        public bool IsFlying;
        public bool HasTorchLit;
        public bool ToJump;
        public bool ToMoveLeft;
        public bool ToMoveRight;
        public bool ToMoveForward;
        public bool ToMoveBack;
        public bool ToMoveUp;
        public bool ToMoveDown;

        public Vector3 Forward;
        public Vector3 Right;

        /// <summary>
        /// Because &amp;&amp; binds looser than |, this reads !IsFlying &amp;&amp; (any of the four
        /// directions); vertical input is not counted. AddDrag uses it to choose the grounded drag.
        /// </summary>
        public bool ToMoveAny => !IsFlying && ToMoveLeft | ToMoveRight | ToMoveForward | ToMoveBack;

        /// <summary>
        /// IsFlying and HasTorchLit are left untouched, so they persist across frames as toggles
        /// while the per-frame flags and axes reset.
        /// </summary>
        public void Clear()
        {
            ToJump = false;
            ToMoveLeft = false;
            ToMoveRight = false;
            ToMoveForward = false;
            ToMoveBack = false;
            ToMoveUp = false;
            ToMoveDown = false;
            Forward = Vector3.zero;
            Right = Vector3.zero;
        }
    }

    /// <summary>
    /// The collision loop stops sweeping once the remaining motion is shorter than this.
    /// </summary>
    private const float MARGIN = 0.01f;
    /// <summary>
    /// The body is parked 0.01 * 0.9 = 0.009 units short of a surface, leaving a skin gap below
    /// MARGIN.
    /// </summary>
    private const float MARGIN_MARGIN = 0.9f;

    private static PlayerBody instance = null;

    public static PlayerBody Instance => instance;

    public static Vector3 PositionReal => instance == null ? Vector3.zero : FloatingOrigin.FakeToReal(instance.transform.position);

    public static Vector3 PositionFake => instance == null ? Vector3.zero : instance.transform.position;

    private WaterFog waterFog;

    private Vector3 velocity;

    private BodyInputs lastInputs;

    /// <summary>
    /// Frame of the last ground jump; AddGravity caps the gravity step while the frame count has
    /// not passed it.
    /// </summary>
    private int lastJumpFrame = -1;
    private float lastJump;
    /// <summary>
    /// Set to the current time while the feet are out of water and to 0 while the head is
    /// submerged; Jump measures its swim cooldown from it.
    /// </summary>
    private double lastOutOfWater;
    private double lastSendUpdate = Welremex.Time.SecondsSinceStartDouble;
    /// <summary>
    /// Milliseconds since start of the last fall-damage report, used to drop reports closer than
    /// 250 ms apart.
    /// </summary>
    private long lastFallDamage;

    private bool isGrounded;
    private bool physicsEnabled;
    private bool hasFeetUnderWater;
    private bool hasHeadUnderWater;

    private float health;
    private float healthMax;
    private Vector3 lastFootStepWalking;

    public static Vector3 Forward => instance == null ? Vector3.zero : instance.lastInputs.Forward;
    public static Vector3 Right => instance == null ? Vector3.zero : instance.lastInputs.Right;

    public static bool Exists => instance != null;

    /// <summary>
    /// True only once the voxel at the player's real position can be queried; Update freezes the
    /// body until then.
    /// </summary>
    public static bool IsLoaded => Exists && Data.World != null && Data.World.TryIsSolid(new Vector3Int(PositionReal), out bool _);

    public static float Health => instance == null ? 100f : instance.health;
    public static float HealthMax => instance == null ? 100f : instance.healthMax;

    public static void SetHealth(float health, float healthMax) => instance.SetHealthInstance(health, healthMax);
    /// <summary>
    /// Adds a raw velocity change with no deltaTime scaling, unlike the private Acceleration
    /// overload.
    /// </summary>
    public static void AddForce(Vector3 v) => instance.velocity += v;

    public static void SetPosition(Vector3 realPosition)
    {
        Log.Write("Received player position: {0}", realPosition);
        // Worked case: a received y of 10 puts the body at real y 11.3, and the immediate
        // SendUpdate reports 10.3 because it subtracts 1.
        realPosition.y += 1.3f;
        instance.transform.position = FloatingOrigin.RealToFake(realPosition);
        instance.SendUpdate();
    }

    public static void TakeDamage(float dmg)
    {
        if (instance != null)
            instance.InstanceTakeDamage(dmg);
    }

    public static bool TryRaycast(VoxelPhysics.RayCastType rayType, float range, int layerMask, out VoxelRayCastHit hit) => VoxelPhysics.RayCast(PositionReal, Forward, range, rayType, layerMask, out hit);

    public static bool TryRaycast(VoxelPhysics.RayCastType rayType, float range, out VoxelRayCastHit hit) => TryRaycast(rayType, range, -1, out hit);

    private static int defaultLayerMask;
    private static bool setDefaultLayerMask;

    /// <summary>
    /// The NPC collider mask is looked up once, on first use, and the range comes from the server's
    /// build distance.
    /// </summary>
    public static bool TryRaycast(VoxelPhysics.RayCastType rayType, out VoxelRayCastHit hit)
    {
        if (!setDefaultLayerMask)
        {
            defaultLayerMask = LayerMask.GetMask("NPCRoughCollider");
            setDefaultLayerMask = true;
        }
        return TryRaycast(rayType, ServerProvidedSettings.Instance.BuildDistance, defaultLayerMask, out hit);
    }

    public static bool StandsIn(Vector3Int voxel)
    {
        if (instance == null)
            return false;
        return instance.StandsInInstance(voxel);
    }

    [ModCallback(EModCallbackType.OnOriginShift, "welremex.client.playeroriginshift")]
    private static void OnShift(Vector3Int shift)
    {
        if (instance != null)
            instance.transform.position -= shift.Vector;
    }

    /// <summary>
    /// True if any body point, offset from the real position and turned into a voxel coordinate,
    /// equals the given voxel; an empty point list gives false.
    /// </summary>
    public bool StandsInInstance(Vector3Int voxel)
    {
        Vector3 pos = PositionReal;
        List<Vector3> bodyPoints = ServerProvidedSettings.Instance.BodyPoints;
        for (int i = 0; i < bodyPoints.Count; i++)
            if (voxel == new Vector3Int(pos + bodyPoints[i]))
                return true;
        return false;
    }

    /// <summary>
    /// Updates the HUD and local fields. On zero or less it reports death reliably, closes the
    /// escape menu if open and shows the Death popup; each non-positive update repeats this.
    /// </summary>
    public void SetHealthInstance(float health, float healthMax)
    {
        HealthBar.Health = this.health = health;
        HealthBar.HealthMax = this.healthMax = healthMax;
        if (health <= 0f)
        {
            using (ByteBuilder byteBuilder = ByteBuilder.Get())
            {
                byteBuilder.Write((ushort)ServerMessageType.OnPlayerDeath);
                ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
            }
            if ((SceneManagerWrapper.GetStateFirstPerson() & SceneStateIngame.EscapeMenu) != 0)
                SceneManagerWrapper.UnloadEscapeMenu();
            ManagementObject.ActivatePopup("Death");
        }
    }

    /// <summary>
    /// The ground jump needs isGrounded and JumpCooldown seconds since the last one and is an
    /// instant velocity change. Swimming upward is applied separately, as acceleration, whenever
    /// the feet are in water. With feet in but head out, the partial boost needs
    /// SwimUpPowerCooldown seconds since lastOutOfWater. After surfacing from a dive,
    /// lastOutOfWater is 0, so the partial boost applies at once. Wading in from dry land keeps the
    /// on-cooldown value until that time passes.
    /// </summary>
    public void Jump()
    {
        if (isGrounded && Time.time - lastJump > ServerProvidedSettings.Instance.JumpCooldown)
        {
            lastJump = Time.time;
            lastJumpFrame = Time.renderedFrameCount;
            PlayFootStep(PositionReal);
            AddForce(Vector3.up * ServerProvidedSettings.Instance.JumpPower, ForceMode.VelocityChange);
        }
        if (hasFeetUnderWater)
        {
            if (hasHeadUnderWater)
                AddForce(Vector3.up * ServerProvidedSettings.Instance.SwimUpPowerFull, ForceMode.Acceleration);
            else if (Welremex.Time.SecondsSinceStartDouble - lastOutOfWater > ServerProvidedSettings.Instance.SwimUpPowerCooldown)
                AddForce(Vector3.up * ServerProvidedSettings.Instance.SwimUpPowerPartial, ForceMode.Acceleration);
            else
                AddForce(Vector3.up * ServerProvidedSettings.Instance.SwimUpPowerOnCooldown, ForceMode.Acceleration);
        }
    }

    /// <summary>
    /// The inputs are stored first, because AddDrag reads them later in Update.
    /// </summary>
    public void Move(BodyInputs inputs)
    {
        bool inBlock = IsInBlock;

        lastInputs = inputs;

        Vector3 accelVec = Vector3.zero;
        Vector3 rightVec = inputs.Right;
        Vector3 forwardVec = inputs.Forward;
        // When walking, the axes are flattened so looking up or down does not change ground speed.
        // A straight-up look flattens forward to zero, and Normalize leaves it zero.
        if (!inputs.IsFlying && !inBlock)
        {
            forwardVec.y = 0;
            rightVec.y = 0;
        }
        GetComponent<Light>().enabled = inputs.HasTorchLit;
        forwardVec.Normalize();
        rightVec.Normalize();

        if (inputs.ToJump)
            Jump();
        if (inputs.ToMoveForward)
            accelVec += forwardVec;
        if (inputs.ToMoveLeft)
            accelVec -= rightVec;
        if (inputs.ToMoveBack)
            accelVec -= forwardVec;
        if (inputs.ToMoveRight)
            accelVec += rightVec;
        // Normalizing the sum keeps diagonals from being faster: forward+right has length 1.414
        // and becomes 1, while opposing keys cancel to zero.
        accelVec.Normalize();

        // In this mode physics is switched off and the position is moved directly. Up/down are
        // added after normalizing, so diagonal climbing can reach length 1.414.
        if (inputs.IsFlying || inBlock)
        {
            physicsEnabled = false;
            if (inputs.ToMoveUp)
                accelVec += Vector3.up;
            if (inputs.ToMoveDown)
                accelVec -= Vector3.up;
            float speed = 1f;
            if (inputs.IsFlying)
            {
                // Boost and slow apply while their key timestamps are under 0.1 s of real time
                // old, and both can multiply together.
                if (Time.realtimeSinceStartup - InputManager.FlyingSpeedQuickLast < 0.1f)
                    speed *= ServerProvidedSettings.Instance.FlySpeedBoost;
                if (Time.realtimeSinceStartup - InputManager.FlyingSpeedSlowLast < 0.1f)
                    speed *= ServerProvidedSettings.Instance.FlySpeedSlower;
            }
            else
                speed = 0.2f;
            transform.position += accelVec * ServerProvidedSettings.Instance.FlySpeedBase * Time.deltaTime * speed;
        }
        else
        {
            // In the air, steering is scaled by UngroundedControl; AddForce then multiplies by
            // deltaTime.
            if (!isGrounded)
                accelVec *= ServerProvidedSettings.Instance.UngroundedControl;
            physicsEnabled = true;
            AddForce(accelVec * (InputManager.GetKeyState(InputManager.KeyEntries.Sprint) ? ServerProvidedSettings.Instance.MovePowerSprint : ServerProvidedSettings.Instance.MovePower), ForceMode.Acceleration);
        }
    }

    /// <summary>
    /// False when the voxel cannot be queried, so unloaded terrain never counts as inside a block.
    /// </summary>
    private bool IsInBlock => Data.World.TryIsSolid(new Vector3Int(PositionReal), out bool solid) && solid;

    // Use this for initialization
    private void Start()
    {
        waterFog = new WaterFog();
        // All static accessors depend on this assignment.
        instance = this;
        physicsEnabled = true;
    }

    private void PlayFootStep(Vector3 posReal)
    {
        AudioManager.Play(posReal + new Vector3(0, 0.5f, 0), "footStep");
        lastFootStepWalking = posReal;
    }

    /// <summary>
    /// FootStepCooldown is compared against distance moved since the last step sound, not against
    /// time.
    /// </summary>
    private void CheckFootStepWalking()
    {
        if ((PositionReal - lastFootStepWalking).magnitude > ServerProvidedSettings.Instance.FootStepCooldown)
            PlayFootStep(PositionReal);
    }

    private void Update()
    {
        // Until terrain is queryable, velocity is dropped and the body counts as grounded, so no
        // fall speed builds up.
        if (!IsLoaded)
        {
            velocity = Vector3.zero;
            isGrounded = true;
            return;
        }

        Vector3 originalPos = FloatingOrigin.FakeToReal(transform.position);

        if (physicsEnabled)
        {
            Chunk c = Data.World.GetChunk(new Vector3Int(originalPos).ToChunk());
            // Physics waits for the chunk to reach at least Written; until then the body holds
            // still but keeps its velocity.
            if (c != null && c.chunkType >= ChunkType.Written)
            {
                AddGravity();
                AddDrag();

                Vector3 deltaPos = velocity * Time.deltaTime;

                // Shortens deltaPos so the box stops just short of solids, and returns the voxel
                // faces struck.
                VoxelSide hit = CheckCollisions(originalPos, ref deltaPos);

                // Falling onto ground strikes a voxel's Top face. OnHittingGround runs before
                // velocity.y is zeroed below, so it still sees the impact speed.
                if ((hit & VoxelSide.Top) != 0)
                {
                    if (!isGrounded)
                    {
                        OnHittingGround();
                        isGrounded = true;
                        PlayFootStep(PositionReal);
                    }
                }
                else
                    isGrounded = false;

                // Each blocked axis loses its velocity, while the free axes keep sliding.
                if ((hit & (VoxelSide.Left | VoxelSide.Right)) != 0)
                    velocity.x = 0;
                if ((hit & (VoxelSide.Bottom | VoxelSide.Top)) != 0)
                    velocity.y = 0;
                if ((hit & (VoxelSide.Front | VoxelSide.Back)) != 0)
                    velocity.z = 0;

                transform.position += deltaPos;
                if (isGrounded)
                    CheckFootStepWalking();
            }
        }
        else
        {
            isGrounded = true;
            velocity = Vector3.zero;
        }

        // The light is refreshed every frame, so server setting changes show without a restart.
        GetComponent<Light>().range = ServerProvidedSettings.Instance.LightRange;
        GetComponent<Light>().intensity = ServerProvidedSettings.Instance.LightIntensity;
        GetComponent<Light>().color = ServerProvidedSettings.Instance.LightColor;

        DebugStats.SetStat(DebugStats.NumberType.PositionX, originalPos.x);
        // The display shows Y one unit lower, the same offset SendUpdate applies.
        DebugStats.SetStat(DebugStats.NumberType.PositionY, originalPos.y - 1.0);
        DebugStats.SetStat(DebugStats.NumberType.PositionZ, originalPos.z);

        // Position updates are throttled to at most one per 0.16 s.
        if (ClientWrapper.IsAlive && Welremex.Time.SecondsSinceStartDouble - lastSendUpdate > 0.16)
        {
            lastSendUpdate = Welremex.Time.SecondsSinceStartDouble;
            SendUpdate();
        }

        if (Data.World == null)
            return;

        // Water state uses the position from the start of the frame, so Jump and AddDrag see it
        // one frame late.
        CheckWaterSplashing(originalPos);
        if (hasHeadUnderWater)
            lastOutOfWater = 0;
        else if (!hasFeetUnderWater)
            lastOutOfWater = Welremex.Time.SecondsSinceStartDouble;
        waterFog.Check();
    }

    /// <summary>
    /// Local health is not changed here; the server decides, and the result comes back through
    /// SetHealth.
    /// </summary>
    private void InstanceTakeDamage(float dmg)
    {
        using (ByteBuilder byteBuilder = ByteBuilder.Get())
        {
            byteBuilder.Write((ushort)ServerMessageType.TakePlayerDamage);
            byteBuilder.Write(dmg);
            ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
        }
    }

    /// <summary>
    /// Worked case: with a safe speed of 10, base damage 2 and 0.5 per unit, landing at 16 reports
    /// 2 + 6 * 0.5 = 5 damage.
    /// </summary>
    private void OnHittingGround()
    {
        float fallSpeed = -velocity.y;
        if (fallSpeed < ServerProvidedSettings.Instance.FallDamageSafeSpeed)
            return;
        if (Welremex.Time.MillisecondsSinceStart - lastFallDamage < 250)
            return;
        lastFallDamage = Welremex.Time.MillisecondsSinceStart;
        fallSpeed -= ServerProvidedSettings.Instance.FallDamageSafeSpeed;
        float dmg = ServerProvidedSettings.Instance.FallDamageBaseDamage + fallSpeed * ServerProvidedSettings.Instance.FallDamagePerUnit;
        InstanceTakeDamage(dmg);
        AudioManager.Play(PositionReal, "bodyFall");
    }

    /// <summary>
    /// Sends the real position lowered by 1 and the camera yaw in degrees, using the default
    /// reliability.
    /// </summary>
    private void SendUpdate()
    {
        using (ByteBuilder byteBuilder = ByteBuilder.Get())
        {
            byteBuilder.Write((ushort)ServerMessageType.UpdatePlayerPosition);
            Vector3 pos = PositionReal;
            pos.y -= 1;
            byteBuilder.Write(pos);
            byteBuilder.Write(Camera.main.transform.rotation.eulerAngles.y);
            ClientWrapper.Send(byteBuilder.ToArray());
        }
    }

    /// <summary>
    /// Builds an axis-aligned box around the position and all body points, then sweeps it along
    /// deltaPos. Each hit clips the struck axis and the loop recasts with what remains, so motion
    /// slides along surfaces. The loop ends when the remainder drops below MARGIN or nothing is
    /// hit.
    /// </summary>
    private VoxelSide CheckCollisions(Vector3 position, ref Vector3 deltaPos)
    {
        Bounds axisBounds = new Bounds(position, Vector3.zero);
        ServerProvidedSettings settings = ServerProvidedSettings.Instance;
        for (int i = 0; i < settings.BodyPoints.Count; i++)
            axisBounds.Encapsulate(settings.BodyPoints[i] + position);

        VoxelSide hit = VoxelSide.None;

        while (deltaPos.magnitude >= MARGIN
            && VoxelPhysics.RayCastVoxel(axisBounds.center, axisBounds.size, deltaPos.normalized, deltaPos.magnitude, VoxelPhysics.RayCastType.Solid, out VoxelRayCastHit hitReal))
        {
            CheckCollisionHelper(hitReal.voxelSideHit, ref deltaPos, hitReal.distanceToHit * deltaPos.normalized);
            hit |= hitReal.voxelSideHit;
        }
        // Those sweeps skip axis remainders under MARGIN, so each axis gets a short probe toward
        // an unhit face. Moving -x strikes a voxel's Right face. Worked case: x = -0.005 with a
        // wall 0.004 away sets x to 0.009 - 0.004 = +0.005, restoring the 0.009 gap.
        if ((hit & VoxelSide.Right) == 0 && deltaPos.x < 0f && deltaPos.x > -MARGIN)
        {
            if (VoxelPhysics.RayCastVoxel(axisBounds.center, axisBounds.size, Vector3.left, MARGIN, VoxelPhysics.RayCastType.Solid, out VoxelRayCastHit hitReal))
            {
                hit |= hitReal.voxelSideHit;
                deltaPos.x = MARGIN * MARGIN_MARGIN - hitReal.distanceToHit;
            }
        }
        else if ((hit & VoxelSide.Left) == 0 && deltaPos.x > 0f && deltaPos.x < MARGIN)
            if (VoxelPhysics.RayCastVoxel(axisBounds.center, axisBounds.size, Vector3.right, MARGIN, VoxelPhysics.RayCastType.Solid, out VoxelRayCastHit hitReal))
            {
                hit |= hitReal.voxelSideHit;
                deltaPos.x = hitReal.distanceToHit - MARGIN * MARGIN_MARGIN;
            }
        if ((hit & VoxelSide.Top) == 0 && deltaPos.y < 0f && deltaPos.y > -MARGIN)
        {
            if (VoxelPhysics.RayCastVoxel(axisBounds.center, axisBounds.size, Vector3.down, MARGIN, VoxelPhysics.RayCastType.Solid, out VoxelRayCastHit hitReal))
            {
                hit |= hitReal.voxelSideHit;
                deltaPos.y = MARGIN * MARGIN_MARGIN - hitReal.distanceToHit;
            }
        }
        else if ((hit & VoxelSide.Bottom) == 0 && deltaPos.y > 0f && deltaPos.y < MARGIN)
            if (VoxelPhysics.RayCastVoxel(axisBounds.center, axisBounds.size, Vector3.up, MARGIN, VoxelPhysics.RayCastType.Solid, out VoxelRayCastHit hitReal))
            {
                hit |= hitReal.voxelSideHit;
                deltaPos.y = hitReal.distanceToHit - MARGIN * MARGIN_MARGIN;
            }
        if ((hit & VoxelSide.Front) == 0 && deltaPos.z < 0f && deltaPos.z > -MARGIN)
        {
            if (VoxelPhysics.RayCastVoxel(axisBounds.center, axisBounds.size, Vector3.back, MARGIN, VoxelPhysics.RayCastType.Solid, out VoxelRayCastHit hitReal))
            {
                hit |= hitReal.voxelSideHit;
                deltaPos.z = MARGIN * MARGIN_MARGIN - hitReal.distanceToHit;
            }
        }
        else if ((hit & VoxelSide.Back) == 0 && deltaPos.z > 0f && deltaPos.z < MARGIN)
            if (VoxelPhysics.RayCastVoxel(axisBounds.center, axisBounds.size, Vector3.forward, MARGIN, VoxelPhysics.RayCastType.Solid, out VoxelRayCastHit hitReal))
            {
                hit |= hitReal.voxelSideHit;
                deltaPos.z = hitReal.distanceToHit - MARGIN * MARGIN_MARGIN;
            }
        return hit;
    }

    /// <summary>
    /// Sets the struck axis to the distance travelled along it before contact, backed off 0.009
    /// against the motion. For example, moving +x into a Left face gives dirToHit.x - 0.009. The
    /// other axes keep their value so the rest of the motion slides.
    /// </summary>
    private static void CheckCollisionHelper(VoxelSide hit, ref Vector3 deltaPos, Vector3 dirToHit)
    {
        if ((hit & VoxelSide.Left) != 0)
            deltaPos.x = dirToHit.x - MARGIN * MARGIN_MARGIN;
        if ((hit & VoxelSide.Right) != 0)
            deltaPos.x = dirToHit.x + MARGIN * MARGIN_MARGIN;
        if ((hit & VoxelSide.Bottom) != 0)
            deltaPos.y = dirToHit.y - MARGIN * MARGIN_MARGIN;
        if ((hit & VoxelSide.Top) != 0)
            deltaPos.y = dirToHit.y + MARGIN * MARGIN_MARGIN;
        if ((hit & VoxelSide.Back) != 0)
            deltaPos.z = dirToHit.z - MARGIN * MARGIN_MARGIN;
        if ((hit & VoxelSide.Front) != 0)
            deltaPos.z = dirToHit.z + MARGIN * MARGIN_MARGIN;
    }

    private void AddGravity()
    {
        // True only until the frame count passes the jump frame. In that window the gravity step
        // is capped at 0.04 s, so a long frame cannot cancel the jump impulse.
        if (Time.renderedFrameCount - 1 < lastJumpFrame)
            velocity += Vector3.down * ServerProvidedSettings.Instance.Gravity * Math.Min(0.04f, Time.deltaTime);
        else
            velocity += Vector3.down * ServerProvidedSettings.Instance.Gravity * Time.deltaTime;
    }

    /// <summary>
    /// Drag values are per-second retention factors, and head-in-water takes priority over
    /// feet-in-water. Raising them to deltaTime makes the decay frame-rate independent: a factor of
    /// 0.1 over two 0.5 s frames gives 0.316 twice, which is 0.1.
    /// </summary>
    private void AddDrag()
    {
        float dragPower;
        float dragPowerVertical;
        if (hasHeadUnderWater)
        {
            dragPower = ServerProvidedSettings.Instance.DragPowerHeadWater;
            dragPowerVertical = ServerProvidedSettings.Instance.DragPowerWaterVertical;
        }
        else if (hasFeetUnderWater)
        {
            dragPower = ServerProvidedSettings.Instance.DragPowerFeetWater;
            dragPowerVertical = ServerProvidedSettings.Instance.DragPowerWaterVertical;
        }
        else
        {
            // Grounded drag applies only when not rising, so the moment of a jump uses the
            // airborne value.
            if (isGrounded && velocity.y <= 0f)
            {
                if (lastInputs.ToMoveAny)
                    dragPower = ServerProvidedSettings.Instance.DragPowerGrounded;
                else
                    dragPower = ServerProvidedSettings.Instance.DragPowerGroundedNotMoving;
            }
            else
                dragPower = ServerProvidedSettings.Instance.DragPowerUngrounded;
            dragPowerVertical = ServerProvidedSettings.Instance.DragPowerVertical;
        }
        dragPower = Mathf.Pow(dragPower, Time.deltaTime);
        dragPowerVertical = Mathf.Pow(dragPowerVertical, Time.deltaTime);
        velocity.x *= dragPower;
        velocity.y *= dragPowerVertical;
        velocity.z *= dragPower;
    }

    private void AddForce(Vector3 v, ForceMode mode)
    {
        // Acceleration is scaled by deltaTime; any other mode is added unchanged as a velocity
        // change.
        if (mode == ForceMode.Acceleration)
            v *= Time.deltaTime;
        velocity += v;
    }

    /// <summary>
    /// The head is sampled at the eye position and the feet LengthFeetToEyes lower, with sounds
    /// played only on a change of state. A failed voxel query leaves the state as it was, and a
    /// failed head query also skips the feet check.
    /// </summary>
    private void CheckWaterSplashing(Vector3 originalPos)
    {
        bool prevValue = hasHeadUnderWater;
        if (!Data.World.TryGetTypeAt(new Vector3Int(originalPos), out ushort block))
            return;
        hasHeadUnderWater = block == BuiltinBlocks.Water;
        if (prevValue != hasHeadUnderWater)
        {
            if (hasHeadUnderWater)
            {
                AudioManager.SetUnderWaterWeight(0.85f);
                AudioManager.Play(originalPos, "waterSubmergeHead");
            }
            else
            {
                AudioManager.SetUnderWaterWeight(0);
                AudioManager.Play(originalPos, "waterEmergeHead");
            }
        }
        prevValue = hasFeetUnderWater;
        if (!Data.World.TryGetTypeAt(new Vector3Int(originalPos - Vector3.up * ServerProvidedSettings.Instance.LengthFeetToEyes), out block))
            return;
        hasFeetUnderWater = block == BuiltinBlocks.Water;
        if (prevValue != hasFeetUnderWater)
        {
            AudioManager.Play(originalPos, "waterSplashFeet");
        }
    }
}
