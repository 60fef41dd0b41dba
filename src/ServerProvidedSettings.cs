/*
 * Holds the movement, physics, lighting and body-size values that the server sends, read from a
 * JSON string and kept in one static instance. Initialize reads that string from a ByteReader,
 * parses it and builds a new object. The constructor stores the node and loads the auto-filled
 * fields. It then derives LightColor and BodyPoints from the loaded values.
 */
using System.Collections.Generic;
using System.IO;
using General.Settings;
using Welremex;
using Welremex.JSON;
using UnityEngine;

[AutoVariable]
public class ServerProvidedSettings : VariablesHelper
{
    public bool AutoBuildEnabled;

    public float AutoBuildCooldown;

    public float BuildDistance;

    public float BodyDepth;

    public float BodyWidth;

    public float LengthEyesToTop;

    public float LengthFeetToEyes;

    public float LengthFeetToGround;

    public float JumpCooldown;

    public float JumpPower;

    public float Gravity;

    public float FlySpeedBase;

    public float FlySpeedBoost;

    public float FlySpeedSlower;

    public float MovePower;

    public float MovePowerSprint;

    public float DragPowerGrounded;

    public float DragPowerGroundedNotMoving;

    public float DragPowerUngrounded;

    public float DragPowerVertical;

    public float DragPowerFeetWater;

    public float DragPowerHeadWater;

    public float DragPowerWaterVertical;

    public float SwimUpPowerFull;

    public float SwimUpPowerOnCooldown;

    public float SwimUpPowerCooldown;

    public float SwimUpPowerPartial;

    public float UngroundedControl;

    public float LightRange;

    public float LightColorR;

    public float LightColorG;

    public float LightColorB;

    public float LightIntensity;

    public float FallDamageSafeSpeed;

    public float FallDamageBaseDamage;

    public float FallDamagePerUnit;

    public float FootStepCooldown;

    public float ColonistMovementSpeed;

    public float StandardMonsterMovementSpeed;

    /// <summary>
    /// Built once in the constructor from the three LightColor components. The three-argument Unity
    /// constructor gives it an alpha of 1, and changing the components later does not update it.
    /// </summary>
    [NonAutoVariable]
    public Color LightColor;

    /// <summary>
    /// Twelve offsets from eye level, forming four-corner rings at three heights: head top, halfway
    /// down to the feet, and the feet.
    /// </summary>
    [NonAutoVariable]
    public List<Vector3> BodyPoints;

    private static ServerProvidedSettings instance;

    /// <summary>
    /// Null until Initialize runs. Each Initialize call replaces the object, so a reference cached
    /// earlier keeps the old values.
    /// </summary>
    public static ServerProvidedSettings Instance => instance;

    public ServerProvidedSettings(JSONNode node)
    {
        rootSettingsNode = node;
        // The derived values below read fields filled by this call, so it has to come before them.
        LoadAutoVariables(this, false);
        LightColor = new Color(LightColorR, LightColorG, LightColorB);
        float bodyWidth = BodyWidth;
        float lengthEyesToTop = LengthEyesToTop;
        float bodyDepth = BodyDepth;
        float lengthFeetToEyes = LengthFeetToEyes;
        // Width and depth act as half-extents, since corners sit at plus and minus each value. For
        // example, width 0.3, eyes-to-top 0.2 and feet-to-eyes 1.6 give y levels of 0.2, -0.8 and
        // -1.6, with x at ±0.3.
        float halfFeetToEyes = lengthFeetToEyes * 0.5f;
        BodyPoints = new List<Vector3>(12)
        {
            new Vector3(bodyWidth, lengthEyesToTop, bodyDepth),
            new Vector3(bodyWidth, lengthEyesToTop, 0f - bodyDepth),
            new Vector3(0f - bodyWidth, lengthEyesToTop, bodyDepth),
            new Vector3(0f - bodyWidth, lengthEyesToTop, 0f - bodyDepth),
            new Vector3(bodyWidth, 0f - halfFeetToEyes, 0f - bodyDepth),
            new Vector3(0f - bodyWidth, 0f - halfFeetToEyes, bodyDepth),
            new Vector3(0f - bodyWidth, 0f - halfFeetToEyes, 0f - bodyDepth),
            new Vector3(bodyWidth, 0f - halfFeetToEyes, bodyDepth),
            new Vector3(bodyWidth, 0f - lengthFeetToEyes, bodyDepth),
            new Vector3(bodyWidth, 0f - lengthFeetToEyes, 0f - bodyDepth),
            new Vector3(0f - bodyWidth, 0f - lengthFeetToEyes, bodyDepth),
            new Vector3(0f - bodyWidth, 0f - lengthFeetToEyes, 0f - bodyDepth)
        };
    }

    public static void Initialize(ByteReader reader)
    {
        // The using block disposes the string reader once parsing ends, and the static instance is
        // swapped only after parsing and construction return.
        using (StreamReader streamReader = reader.ReadStringAsReader())
        {
            JSONNode node = JSON.DeserializeFromReader(streamReader);
            instance = new ServerProvidedSettings(node);
        }
    }
}
