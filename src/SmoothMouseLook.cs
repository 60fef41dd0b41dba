/*
 * Mouse-look camera component that only acts while the cursor is locked. In free mode it adds each
 * frame's mouse delta, scaled and optionally smoothed, to running yaw/pitch offsets from
 * targetDirection and rebuilds the local rotation from them. In fixed-point mode it moves the
 * parent along the line to a raycast focus point, keeps the chosen distance and looks at the
 * point, with forward/back keys changing the distance. Start stores the last started component in
 * a static field that the static toggles act on.
 */
using System;

using UnityEngine;
using Welremex;
using Client;
using Time = UnityEngine.Time;

public class SmoothMouseLook : MonoBehaviour
{
    /// <summary>
    /// Total allowed range per axis; 176 on y limits pitch to ±88 degrees, and 360 on x leaves yaw
    /// unclamped.
    /// </summary>
    public Vector2 clampInDegrees = new Vector2(360f, 176f);
    private bool defaultSmoothness = true;
    private Vector2 _mouseAbsolute;
    private Vector2 _smoothMouse;
    public bool lockCursor;
    public Vector2 targetDirection;
    private Variables variables = new Variables();
    private FocusState focusState = FocusState.Free;
    private Vector3 focusPoint;
    private float focusDistance;
    private static SmoothMouseLook instance;

    public static void ToggleFocusPoint()
    {
        if (instance == null)
        {
            return;
        }
        // Leaving fixed-point mode clears the accumulated offsets and rebases targetDirection on
        // the current angles, so free look resumes from where the camera now faces instead of
        // jumping back.
        if (instance.focusState == FocusState.FixedPoint)
        {
            instance.focusState = FocusState.Free;
            instance._mouseAbsolute = Vector2.zero;
            instance._smoothMouse = Vector2.zero;
            instance.targetDirection = instance.transform.localEulerAngles;
        }
        else
        {
            Shared.VoxelRayCastHit hit;
            // On a miss within 300 units the mode stays Free.
            if (PlayerBody.TryRaycast(VoxelPhysics.RayCastType.PlayerInteractionWater, 300f, out hit))
            {
                instance.focusState = FocusState.FixedPoint;
                // The hit point is stored in real coordinates so it stays put if the floating
                // origin shifts; Update converts it back each frame.
                instance.focusPoint = FloatingOrigin.FakeToReal(PlayerBody.PositionFake + hit.distanceToHit * PlayerBody.Forward);
                instance.focusDistance = hit.distanceToHit;
            }
        }
    }
    public static void ToggleSpecialSmoothing()
    {
        if (instance == null)
        {
            return;
        }
        instance.defaultSmoothness = !instance.defaultSmoothness;
    }

    void Start()
    {
        instance = this;
        CursorWrapper.Lock();
        targetDirection = transform.localRotation.eulerAngles;
        // Frozen physics rotation keeps a rigidbody from turning the camera against this script.
        if (GetComponent<Rigidbody>())
            GetComponent<Rigidbody>().freezeRotation = true;
    }

    void Update()
    {
        if (CursorWrapper.IsLocked)
        {
            if (focusState == FocusState.FixedPoint)
            {
                if (InputManager.GetKeyState(InputManager.KeyEntries.MoveForward))
                {
                    // The distance changes at 5 units per second while the key is held.
                    focusDistance -= Time.deltaTime * 5;
                }
                if (InputManager.GetKeyState(InputManager.KeyEntries.MoveBack))
                {
                    focusDistance += Time.deltaTime * 5;
                }
                Vector3 point = FloatingOrigin.RealToFake(focusPoint);
                Vector3 cam = transform.parent.position;
                Vector3 dir = cam - point;
                // The camera keeps its current bearing from the point and is only rescaled to
                // focusDistance along it.
                dir = dir.normalized * focusDistance;
                transform.parent.position = point + dir;
                transform.LookAt(point);
            }
            else
            {
                Vector2 sense, smooth;
                bool smoothing;
                if (defaultSmoothness)
                {
                    SavedVariables.Variables v = SavedVariables.Get;
                    sense = new Vector2(v.MouseSensitivityX, v.MouseSensitivityY);
                    smooth = new Vector2(v.MouseSmoothingX, v.MouseSmoothingY);
                    smoothing = v.MouseSmoothingOn;
                }
                else
                {
                    // The special profile always smooths, using its own sensitivity and smoothing
                    // values.
                    smoothing = true;
                    sense = new Vector2(variables.SpecialSensitivityX, variables.SpecialSensitivityY);
                    smooth = new Vector2(variables.SpecialSmoothingX, variables.SpecialSmoothingY);
                }
                Quaternion qt = Quaternion.Euler(targetDirection);
                Vector2 delta = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));
                if (smoothing)
                {
                    delta = Vector2.Scale(delta, sense);
                    // Lerp moves a fraction deltaTime/smooth toward the new delta each frame: at
                    // 0.016 s and smoothing 0.1 the smoothed value covers 16% of the gap.
                    // Mathf.Lerp clamps that fraction to 1, so a smoothing value at or below the
                    // frame time follows the raw delta.
                    _smoothMouse.x = Mathf.Lerp(_smoothMouse.x, delta.x, Time.deltaTime / smooth.x);
                    _smoothMouse.y = Mathf.Lerp(_smoothMouse.y, delta.y, Time.deltaTime / smooth.y);
                    _mouseAbsolute += _smoothMouse;
                }
                else
                {
                    _mouseAbsolute += Vector2.Scale(delta, sense);
                }
                if (clampInDegrees.x < 360)
                {
                    _mouseAbsolute.x = Mathf.Clamp(_mouseAbsolute.x, -clampInDegrees.x * 0.5f, clampInDegrees.x * 0.5f);
                }
                if (clampInDegrees.y < 360)
                {
                    _mouseAbsolute.y = Mathf.Clamp(_mouseAbsolute.y, -clampInDegrees.y * 0.5f, clampInDegrees.y * 0.5f);
                }
                // Pitch turns about the base rotation's right axis, negated so moving the mouse up
                // tilts the view up; yaw is then applied about world up expressed in the new local
                // frame.
                Quaternion xQuaternion = Quaternion.AngleAxis(-_mouseAbsolute.y, qt * Vector3.right);
                transform.localRotation = xQuaternion * qt;
                Quaternion yQuaternion = Quaternion.AngleAxis(_mouseAbsolute.x, transform.InverseTransformDirection(Vector3.up));
                transform.localRotation *= yQuaternion;
            }
        }
    }
    private enum FocusState
    {
        Free,
        FixedPoint
    }

    /// <summary>
    /// Values for the special smoothing profile, built with the client settings path and the
    /// "MouseLook" section passed to VariablesHelper.
    /// </summary>
    [General.Settings.AutoVariable]
    public class Variables : General.Settings.VariablesHelper
    {
        public float SpecialSensitivityX;
        public float SpecialSensitivityY;
        public float SpecialSmoothingX;
        public float SpecialSmoothingY;

        public Variables() : base("gamedata/settings/client.json", "MouseLook") { }
    }
}
