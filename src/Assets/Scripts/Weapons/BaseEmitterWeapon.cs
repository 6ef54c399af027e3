/*
 * Weapon that, once fired, emits activators repeatedly for a set duration. FireWeapon enables the
 * component and schedules StopEmit. FixedUpdate counts a timer down and, on the server, calls the
 * subclass's SpawnActivator each time the timer reaches zero, then reloads it to the emit tick.
 */
using Assets.Scripts.Networking.V2.Player;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
	[Beebyte.Obfuscator.Skip]
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class BaseEmitterWeapon : BaseWeapon
	{
		[SerializeField]
		protected BaseActivator _baseActivatorPrefab;

		[JsonProperty]
		[SerializeField]
		protected float _emitDuration;
		[JsonProperty]
		[SerializeField]
		protected float _emitTick;
		[JsonProperty]
		[SerializeField]
		protected float _singleTrailLifeTime = 1f;

		private float _tickTimer;

		protected override void Start()
		{
			base.Start();

			if (_baseActivatorPrefab == null)
			{
				Destroy(this);
				Debug.LogError("BaseTrailWeapon with no BaseTrail Prefab");
				return;
			}
            
			enabled = false;
		}

		protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
		{
			// Drops any pending StopEmit, so firing again restarts the full emit duration.
			CancelInvoke();
            
			Invoke("StopEmit", _emitDuration);
			// A zero timer makes the next FixedUpdate emit at once; with an emit tick of 0.2,
			// later emits follow every 0.2 s until StopEmit disables the component.
			_tickTimer = 0;
			enabled = true;
		}

		private void FixedUpdate()
		{
			if (!CanEmit() || (isClient && !isServer))
			{
				return;
			}

			SpawnActivator();

			ResetTimer();
		}

		protected abstract void SpawnActivator();

		private void ResetTimer()
		{
			_tickTimer = _emitTick;
		}

		private bool CanEmit()
		{
			_tickTimer -= Time.deltaTime;

			if (_tickTimer <= 0)
			{
				return true;
			}

			return false;
		}

		protected virtual void StopEmit()
		{
			enabled = false;
		}
    }
}
