/*
 * Keeps the last three position and rotation samples with their arrival times and blends them into
 * a transform each frame. AddUpdate shifts every sample down one slot, and ApplyInterpolation
 * lerps within the two newest and the two older samples, then between those two results.
 */
using Welremex;
using UnityEngine;

public struct BodyInterpolator
{

	Vector3 position0;
	Vector3 position1;
	Vector3 position2;
	Quaternion rotation0;
	Quaternion rotation1;
	Quaternion rotation2;
	float updateTime;
	double update1;
	double update2;

	/// <summary>
	/// Rotations start as identity because a default Quaternion is all zeros.
	/// </summary>
	public BodyInterpolator(float updateTime) : this()
	{
		this.updateTime = updateTime;
		rotation0 = Quaternion.identity;
		rotation1 = Quaternion.identity;
		rotation2 = Quaternion.identity;
	}

	public float LastDifferenceMagnitude { get { return (position2 - position1).magnitude; } }
	public double TimeSinceUpdate { get { return Welremex.Time.SecondsSinceStartDouble - update2; } }

	public void AddUpdate(Vector3 position, Quaternion rotation)
	{
		position0 = position1;
		position1 = position2;
		position2 = position;

		rotation0 = rotation1;
		rotation1 = rotation2;
		rotation2 = rotation;

		update1 = update2;
		update2 = Welremex.Time.SecondsSinceStartDouble;
	}

	/// <summary>
	/// The newest rotation stays in rotation2, so after the shift the last two rotation slots hold
	/// the same value.
	/// </summary>
	public void AddUpdate(Vector3 position)
	{
		position0 = position1;
		position1 = position2;
		position2 = position;

		rotation0 = rotation1;
		rotation1 = rotation2;

		update1 = update2;
		update2 = Welremex.Time.SecondsSinceStartDouble;
	}

	public float ApplyInterpolation(double timeNow, Transform transform)
	{
		// Factors count in units of updateTime: with 0.16, updates at 1.00 and 1.16 and timeNow
		// 1.24, timeFactor1 is 0.5 and timeFactor0 is 1.5.
		float timeFactor1 = (float)(timeNow - update2) / updateTime;
		float timeFactor0 = (float)(timeNow - update1) / updateTime;

		Vector3 pos1 = Math.Lerp(position1, position2, timeFactor1);
		Vector3 pos0 = Math.Lerp(position0, position1, timeFactor0);
		transform.localPosition = FloatingOrigin.RealToFake(Welremex.Math.Lerp(pos0, pos1, timeFactor1));

		Quaternion rot1 = Math.Lerp(rotation1, rotation2, timeFactor1);
		Quaternion rot0 = Math.Lerp(rotation0, rotation1, timeFactor0);
		transform.localRotation = Math.Lerp(rot0, rot1, timeFactor1);

		return timeFactor1;
	}
}
