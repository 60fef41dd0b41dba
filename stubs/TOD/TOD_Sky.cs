// Stand-in of the Time of Day asset's TOD_Sky: the sky's time (Cycle), place (World), day and night light settings, and whether the sun is up; each frame it applies the day's or night's light intensity to its light source and ambient multiplier to the ambient light, as the asset does; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TOD_Sky : MonoBehaviour
{
	static readonly List<TOD_Sky> instances = new List<TOD_Sky>();

	public TOD_CycleParameters Cycle = new TOD_CycleParameters();
	public TOD_WorldParameters World = new TOD_WorldParameters();
	public TOD_DayParameters Day = new TOD_DayParameters();
	public TOD_NightParameters Night = new TOD_NightParameters();

	// The most recently enabled sky.
	public static TOD_Sky Instance
	{
		get { return instances.Count == 0 ? null : instances[instances.Count - 1]; }
	}

	// The TOD_Components beside this sky (its light source...).
	public TOD_Components Components { get; private set; }

	// The sun's angle from the zenith, in degrees, at the cycle's date and hour for the world's place.
	public float SunZenith
	{
		get
		{
			DateTime date = Cycle.DateTime;
			double declination = -23.44 * Math.Cos(2 * Math.PI / 365 * (date.DayOfYear + 10));
			double solarHour = Cycle.Hour - World.UTC + World.Longitude / 15.0;
			double hourAngle = 15.0 * (solarHour - 12.0);
			double lat = World.Latitude * Math.PI / 180;
			double dec = declination * Math.PI / 180;
			double cosZenith = Math.Sin(lat) * Math.Sin(dec) + Math.Cos(lat) * Math.Cos(dec) * Math.Cos(hourAngle * Math.PI / 180);
			return (float)(Math.Acos(Math.Max(-1.0, Math.Min(1.0, cosZenith))) * 180 / Math.PI);
		}
	}

	public bool IsDay
	{
		get { return SunZenith < 90f; }
	}

	void OnEnable()
	{
		Components = GetComponent<TOD_Components>();
		instances.Add(this);
	}

	void OnDisable()
	{
		instances.Remove(this);
	}

	void LateUpdate()
	{
		bool day = IsDay;
		Components.LightSource.intensity = day ? Day.LightIntensity : Night.LightIntensity;
		RenderSettings.ambientIntensity = day ? Day.AmbientMultiplier : Night.AmbientMultiplier;
	}
}

public class TOD_Components : MonoBehaviour
{
	public Light LightSource;
}

[Serializable]
public class TOD_CycleParameters
{
	public float Hour = 12f;
	public int Day = 1;
	public int Month = 3;
	public int Year = 2000;

	public DateTime DateTime
	{
		get
		{
			DateTime date = new DateTime(Year, Month, Day);
			return date.AddHours(Hour);
		}
		set
		{
			Year = value.Year;
			Month = value.Month;
			Day = value.Day;
			Hour = (float)value.TimeOfDay.TotalHours;
		}
	}

	public long Ticks
	{
		get { return DateTime.Ticks; }
		set { DateTime = new DateTime(value); }
	}
}

[Serializable]
public class TOD_WorldParameters
{
	public float Latitude = 0f;
	public float Longitude = 0f;
	public float UTC = 0f;
}

[Serializable]
public class TOD_DayParameters
{
	public float LightIntensity = 1f;
	public float AmbientMultiplier = 1f;
}

[Serializable]
public class TOD_NightParameters
{
	public float LightIntensity = 0.1f;
	public float AmbientMultiplier = 1f;
}
