/*
 * Switches underwater rendering as the main camera enters or leaves a water block. Check looks up
 * the block type at the camera's position and acts only on a change of the enabled flag. Entering
 * turns on the camera's UnderwaterFog component and global fog, and scales day and night light and
 * ambient; leaving reverses all of this. Variables loads its values from the WaterFog section of
 * the client settings file.
 */
using General.Settings;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class WaterFog
{
    /// <summary>
    /// Records whether the underwater state is applied, so the light multipliers are applied once
    /// on entry and removed once on exit.
    /// </summary>
    bool enabled = false;
    readonly Variables variables = new Variables();

    public void Check()
    {
        Welremex.Vector3Int blockPosition = FloatingOrigin.FakeToReal(new Welremex.Vector3Int(Camera.main.transform.position));
        ushort currentBlock;
        // If no block type is found here, the method returns with fog and lighting left as they
        // are.
        if (!Data.World.TryGetTypeAt(blockPosition, out currentBlock))
        {
            return;
        }
        bool shouldEnable = currentBlock == BlockTypes.Builtin.BuiltinBlocks.Water;
        if (enabled && !shouldEnable)
        {
            Camera.main.GetComponent<UnderwaterFog>().enabled = false;
            RenderSettings.fog = false;
            enabled = false;
            // Division undoes the entry multiplication only if the multipliers are nonzero and
            // unchanged since entry. With 0.5, an intensity of 1.0 drops to 0.5 in water and
            // returns to 1.0 on leaving.
            TOD_Sky.Instance.Day.LightIntensity /= variables.UnderwaterSunMultiplier;
            TOD_Sky.Instance.Day.AmbientMultiplier /= variables.UnderwaterAmbientMultiplier;
            TOD_Sky.Instance.Night.LightIntensity /= variables.UnderwaterSunMultiplier;
            TOD_Sky.Instance.Night.AmbientMultiplier /= variables.UnderwaterAmbientMultiplier;
        }
        if (!enabled && shouldEnable)
        {
            UnderwaterFog underwaterFog = Camera.main.GetComponent<UnderwaterFog>();
            underwaterFog.enabled = true;
            underwaterFog.startDistance = variables.StartDistance;
            RenderSettings.fog = true;
            RenderSettings.fogColor = variables.FogColor;
            RenderSettings.fogDensity = variables.FogDensity;
            RenderSettings.fogStartDistance = variables.FogStart;
            RenderSettings.fogEndDistance = variables.FogEnd;
            RenderSettings.fogMode = variables.FogMode;
            TOD_Sky.Instance.Day.LightIntensity *= variables.UnderwaterSunMultiplier;
            TOD_Sky.Instance.Day.AmbientMultiplier *= variables.UnderwaterAmbientMultiplier;
            TOD_Sky.Instance.Night.LightIntensity *= variables.UnderwaterSunMultiplier;
            TOD_Sky.Instance.Night.AmbientMultiplier *= variables.UnderwaterAmbientMultiplier;
            enabled = true;
        }
    }

    [AutoVariable]
    public class Variables : VariablesHelper
    {
        public float StartDistance, FogDensity, FogStart, FogEnd, UnderwaterSunMultiplier, UnderwaterAmbientMultiplier;
        public FogMode FogMode;
        [NonAutoVariable]
        public Color FogColor;

        public Variables() : base("gamedata/settings/client.json", typeof (WaterFog).Name)
        {
        }

        public override void ReloadSettingsExtension()
        {
            // FogColor is marked NonAutoVariable and is built here from four separate float keys.
            FogColor = new Color(
                GetAs<float>("FogColorR"),
                GetAs<float>("FogColorG"),
                GetAs<float>("FogColorB"),
                GetAs<float>("FogColorA")
            );
        }
    }
}
