/*
 * Stores altitude, azimuth, distance and size values, and can search its own transform and then
 * each parent for a component of a given type.
 */
using System;
using UnityEngine;

public class TOD_Billboard : MonoBehaviour
{
	public float Altitude;

	public float Azimuth;

	public float Distance = 1f;

	public float Size = 1f;

	private T GetComponentInParents<T>() where T : Component
	{
		Transform transform = base.transform;
		T t = transform.GetComponent<T>();
		while ((UnityEngine.Object)t == null && transform.parent != null)
		{
			transform = transform.parent;
			t = transform.GetComponent<T>();
		}
		return t;
	}
}
