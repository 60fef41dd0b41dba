/*
 * Turns player input into movement for the PlayerBody assigned in the inspector. Static methods
 * called by input handlers set flags in the single instance's BodyInputs. Each Update, when the
 * scene state allows it, the camera's forward and right axes are added and the inputs are passed
 * to PlayerBody.Move; the per-frame flags are then cleared. The same Update eases the
 * depth-of-field focus toward what the player looks at. Static methods do nothing before Start
 * sets the instance.
 */
using ColonySurvival.Client;
using ColonySurvival.Client.Scenes;
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using ColonySurvival.Client.UI.Ingame;
using Welremex;
using Shared;
using UnityEngine;
using UnityEngine.PostProcessing;
using Time = UnityEngine.Time;

public class PlayerController : MonoBehaviour {
    private static PlayerController instance;

    /// <summary>
    /// Only gates turning flight on in ToggleFly; clearing it does not end a flight already in
    /// progress.
    /// </summary>
    public static bool AllowsFlight { get => instance == null ? false : instance.allowedToFly; set { if (instance != null) instance.allowedToFly = value; } }

    [SerializeField]
    private PlayerBody body;

    private PlayerBody.BodyInputs inputs;

    private PostProcessingBehaviour postBehaviour;

    private int layerMask;
    private bool allowedToFly;
    private bool autoFocus = true;
    private float focusDistance = 1f;

    /// <summary>
    /// Uses equality, not a bit test, so any extra state flag such as an open menu blocks movement.
    /// </summary>
    private static bool CanMove => SceneManagerWrapper.GetStateFirstPerson() == SceneStateIngame.FirstPerson;

    // Use this for initialization
    private void Start()
    {
        instance = this;
        postBehaviour = GetComponent<PostProcessingBehaviour>();
        GetComponent<Camera>().fieldOfView = SavedVariables.Get.FieldOfView;
        layerMask = LayerMask.GetMask("NPCRoughCollider");
    }

    // Update is called once per frame
    private void Update()
    {
        if (Data.World == null)
            return;

        if (CanMove)
        {
            inputs.Forward = transform.forward;
            inputs.Right = transform.right;

            body.Move(inputs);

            // The focus eases toward the distance of the first hit, or 300 if nothing is hit. The
            // lerp factor d / (d + 1) at 60 fps is about 0.06 when focusing outward (speed 4) and
            // about 0.5 when focusing inward (speed 64), so nearer objects come into focus faster.
            var dof = postBehaviour.profile.depthOfField;
            if (dof.enabled && autoFocus)
            {
                var dofSettings = dof.settings;
                float maxDist = 300;
                if (PlayerBody.TryRaycast(VoxelPhysics.RayCastType.WaterAndSolidAndDoor, 300, layerMask, out var hit))
                    maxDist = hit.distanceToHit;
                float speed;
                if (maxDist > focusDistance)
                    speed = 4f;
                else
                    speed = 64f;
                float deltaDist = Time.deltaTime * speed;
                focusDistance = Mathf.Lerp(focusDistance, maxDist, deltaDist / (deltaDist + 1));
                dofSettings.focusDistance = focusDistance;
                // The edited settings are a copy and must be written back to take effect.
                dof.settings = dofSettings;
            }
        }
        // Cleared every frame even when movement is blocked, so presses made in menus do not queue
        // up.
        inputs.Clear();
    }

    public static void ToggleAutofocus()
    {
        if (instance != null)
            instance.autoFocus = !instance.autoFocus;
    }

    /// <summary>
    /// Turning flight off is always allowed; turning it on needs AllowsFlight, and otherwise the
    /// player gets a chat hint.
    /// </summary>
    public static void ToggleFly()
    {
        if (instance != null)
        {
            if (instance.inputs.IsFlying)
                instance.inputs.IsFlying = false;
            else if (instance.allowedToFly)
                instance.inputs.IsFlying = true;
            else
                ChatBox.AddText("To enable flying, type /setflight true");
        }
    }

    public static void ToggleTorch()
    {
        if (instance != null)
            instance.inputs.HasTorchLit = !instance.inputs.HasTorchLit;
    }

    public static void FlyDown()
    {
        if (instance != null)
            instance.inputs.ToMoveDown = true;
    }

    public static void FlyUp()
    {
        if (instance != null)
            instance.inputs.ToMoveUp = true;
    }

    public static void MoveLeft()
    {
        if (instance != null)
            instance.inputs.ToMoveLeft = true;
    }

    public static void MoveForward()
    {
        if (instance != null)
            instance.inputs.ToMoveForward = true;
    }

    public static void MoveRight()
    {
        if (instance != null)
            instance.inputs.ToMoveRight = true;
    }

    public static void MoveBack()
    {
        if (instance != null)
            instance.inputs.ToMoveBack = true;
    }

    /// <summary>
    /// Sets both flags so one key jumps on foot and ascends while flying or inside a block.
    /// </summary>
    public static void Jump()
    {
        if (instance != null)
        {
            instance.inputs.ToMoveUp = true;
            instance.inputs.ToJump = true;
        }
    }
}
