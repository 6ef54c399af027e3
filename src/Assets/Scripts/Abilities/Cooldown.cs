using System;
using Assets.Scripts.Utils;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	// An ability's cooldown (BaseAbility requires one beside it). CurrentCooldown is the time left until the ability is
	// ready again; the ability's fixed tick recharges it (ManualRechargeTick) so that client prediction and the server agree,
	// in steps without float drift (FloatUtil, as the ability timings count), so a 1 s cooldown takes 50 ticks of 0.02 s.
	[JsonObject(MemberSerialization.OptIn)]
	public class Cooldown : MonoBehaviour
	{
		[SerializeField]
		[JsonProperty]
		[Tooltip("The time in seconds from an activation until the ability is ready again")]
		private float _cooldownTime = 1f;

		private float _currentCooldown;

		public event Action Activated;
		public event Action Ready;

		public float CooldownTime
		{
			get { return _cooldownTime; }
			set { _cooldownTime = value; }
		}

		public float CurrentCooldown
		{
			get { return _currentCooldown; }
			set
			{
				var wasReady = IsReady;
				_currentCooldown = Mathf.Max(0f, value);
				if (!wasReady && IsReady && Ready != null)
				{
					Ready();
				}
			}
		}

		public bool IsReady
		{
			get { return _currentCooldown <= 0f; }
		}

		// 0 right after an activation, 1 when ready.
		public float Readiness
		{
			get { return _cooldownTime <= 0f ? 1f : Mathf.Clamp01(1f - _currentCooldown / _cooldownTime); }
		}

		public bool TryActivate()
		{
			if (!IsReady)
			{
				return false;
			}

			CurrentCooldown = _cooldownTime;
			if (Activated != null)
			{
				Activated();
			}

			return true;
		}

		public void ManualRechargeTick()
		{
			if (IsReady)
			{
				return;
			}

			CurrentCooldown = FloatUtil.SafeFloatSubtraction(_currentCooldown, Time.fixedDeltaTime);
		}

		public void Reset()
		{
			CurrentCooldown = 0f;
		}
	}
}
