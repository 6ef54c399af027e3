/*
 * Rocket barrage projectile that falls straight down at the weapon's fire speed. Its rotation is
 * taken from the synced forward vector, read as Euler angles.
 */
using Assets.Scripts.Networking;
using UnityEngine;
using UnityEngine.Networking;

public class CarpetBombProjectile : RocketBarrageProjectile
{
	public override void OnStartClient()
	{
		base.OnStartClient();

		if (isServer)
		{
			return;
		}

		transform.rotation = Quaternion.Euler(_forward);
	}

	public override void SetRocketForward(Vector3 forward)
	{
		Network_forward = forward;
		transform.rotation = Quaternion.Euler(_forward);
	}

	protected override void FireProjectile()
	{
		base.FireProjectile();

		Network_velocity = Vector3.down * ProjectileWeapon.FireSpeed;
	}
}
