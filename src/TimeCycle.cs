/*
 * Drives the time-of-day sky from tick values pushed in through UpdateTime. Each frame, Update
 * blends from the previous tick to the latest one by the unscaled time since that push, writes the
 * result to the sky cycle and reports the hour to the debug stats. The shadow setters write
 * straight to the sky's light. Before the sky instance exists, they instead store the value and
 * raise a flag, so that Update applies it later.
 */
using System;

using UnityEngine;
using UnityEngine.Rendering;

public class TimeCycle : MonoBehaviour
{
	private static long TicksNow = 0;
	private static long TicksPrevious;
	private static float TimeSinceUpdate;
	private static Material activeSkybox;
	private static bool ShouldUpdateSettings;
	private static LightShadowResolution? NewShadowResolution;
	private static LightShadows? NewShadowsState;
	private static float? NewShadowBias;

	private static bool IsSun
	{
		get { return TOD_Sky.Instance.IsDay; }
	}

	public static void SetShadowResolution(LightShadowResolution shadowRes)
	{
		if (TOD_Sky.Instance == null)
		{
			ShouldUpdateSettings = true;
			NewShadowResolution = shadowRes;
		}
		else
		{
			TOD_Sky.Instance.Components.LightSource.shadowResolution = shadowRes;
		}
	}

	public static void SetShadows(LightShadows state)
	{
		if (TOD_Sky.Instance == null)
		{
			ShouldUpdateSettings = true;
			NewShadowsState = state;
		}
		else
		{
			TOD_Sky.Instance.Components.LightSource.shadows = state;
		}
	}

	public static void SetShadowBias(float bias)
	{
		if (TOD_Sky.Instance == null)
		{
			ShouldUpdateSettings = true;
			NewShadowBias = bias;
		}
		else
		{
			TOD_Sky.Instance.Components.LightSource.shadowBias = bias;
		}
	}

	public static void UpdateTime(long ticks)
	{
		// On the first call, while previous is still zero, both ends start at the same tick, so
		// the sky never sweeps up from zero.
		if (TicksPrevious == 0L)
		{
			TicksPrevious = ticks;
		}
		else
		{
			TicksPrevious = TicksNow;
		}

		TicksNow = ticks;

		// A jump larger than this threshold in either direction sets both ends equal, so the sky
		// snaps to the new time instead of sweeping across the gap.
		if (Welremex.Math.Abs(TicksNow - TicksPrevious) > 108000000000L)
		{
			TicksPrevious = TicksNow;
		}

		// Restarting the elapsed time restarts the blend from TicksPrevious.
		TimeSinceUpdate = 0f;
	}

	void Update()
	{
		TimeSinceUpdate += Time.unscaledDeltaTime;

		// Shadow settings made before the sky existed are applied here once it exists; all three
		// values are written together; any not set keep the light's current value.
		if (ShouldUpdateSettings)
		{
			TOD_Sky.Instance.Components.LightSource.shadowResolution = NewShadowResolution ?? TOD_Sky.Instance.Components.LightSource.shadowResolution;
			TOD_Sky.Instance.Components.LightSource.shadows = NewShadowsState ?? TOD_Sky.Instance.Components.LightSource.shadows;
			TOD_Sky.Instance.Components.LightSource.shadowBias = NewShadowBias ?? TOD_Sky.Instance.Components.LightSource.shadowBias;
			ShouldUpdateSettings = false;
		}

		// The blend factor is the seconds since the last UpdateTime, so TicksNow is reached one
		// second after a push; for example, 0.5 s after a push from 1000 to 2000, the result is
		// 1500.
		long lerpTime = (long)Welremex.Math.Lerp(TicksPrevious, TicksNow, TimeSinceUpdate);

		TOD_Sky.Instance.Cycle.Ticks = lerpTime;

		DebugStats.SetStat(DebugStats.NumberType.DayTime, TOD_Sky.Instance.Cycle.Hour);
	}

	#region Calculations
	const float SunRise = 04.00f;
	const float SunSet = 23.00f;
	/// <summary>
	/// The midpoint of 4 and 23, which is 13.5.
	/// </summary>
	const float SunTop = SunRise + (SunSet - SunRise) / 2f;
	const float MoonRise = 23.00f;
	const float MoonSet = 04.00f;
	/// <summary>
	/// Works out to 4 - (1 + 4) / 2 = 1.5, the middle of a night span that wraps past midnight.
	/// </summary>
	const float MoonTop = MoonSet - ((24f - MoonRise) + MoonSet) / 2f;
	#endregion
}
