/*
 * Serializable camera settings for one unit type: an offset distance, a rotation and a normal and
 * fast follow speed, set through the constructor or as serialized fields.
 */
using Assets.Scripts.Units;
using System;
using UnityEngine;

[Serializable]
public class UnitCameraConfig
{
	public UnitType UnitType;

	public Vector3 Distance;

	public Vector3 Rotation;

	public float FollowSpeed;

	public float FastFollowSpeed;

	public UnitCameraConfig(UnitType unitType, Vector3 distance, Vector3 rotation, float followSpeed, float fastFollowSpeed)
	{
		UnitType = unitType;
		Distance = distance;
		Rotation = rotation;
		FollowSpeed = followSpeed;
		FastFollowSpeed = fastFollowSpeed;
	}
}
