/*
 * Runs a timeline for its nested abilities, measured by the base class's ActiveTime, which grows
 * each tick. Once the start delay passes, the nested abilities are activated once. If a repeat
 * interval is set, they are activated again each time it elapses. When delay plus duration is
 * reached, they are stopped. Activation itself does nothing, so all the work is in InternalTick,
 * which finds each boundary by comparing the current time with the time one fixedDeltaTime
 * earlier. A composite nested under another composite copies that ancestor's delay, duration and
 * cooldown in Start.
 */
using CobraNewtonsoft.Json;
using UnityEngine;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Abilities
{
	/// <summary>
	/// an ability that has a duration and optionally a delay before activation and repeated activation
	/// </summary>
	[Skip, JsonObject(MemberSerialization.OptIn)]
	public class CompositeDurationAbility : CompositeAbility
	{
		#region Editor Properties

		[Tooltip("Initial time delay before the ability starts"), Range(0, 10), JsonProperty, SerializeField]
		private float _startDelay = 0;

		[Tooltip("After starts, how often should repeat activating nested abilities (0 = no repetition)"),
		 Range(0, 5), JsonProperty, SerializeField]
		private float _repeatInterval = 0;

		[Tooltip("The duration of the ability after it starts (delay not included)"), Range(0.1f, 10), JsonProperty, SerializeField]
		private float _abilityDuration = 1f;

		[Tooltip("Does the ability activation disables ability input for the duration of this ability"), JsonProperty, SerializeField]
		private bool _disablesAbilityInput = false;

		#endregion


		/// <summary>
		/// Delay plus duration, in the same units as ActiveTime; fixed once Start has run.
		/// </summary>
		private float _endTime;


		public float AbilityDuration
		{
			get { return _abilityDuration; }
		}

		public float StartDelay
		{
			get { return _startDelay; }
		}


		protected override void Start()
		{
			base.Start();
			if (gameObject.transform.parent != null)
			{
				// The search starts at the parent transform, so this object's own component is
				// skipped and the nearest composite ancestor is used.
				var parentComp = gameObject.transform.parent.GetComponentInParent<CompositeDurationAbility>();
				if (parentComp != null)
				{
					_abilityDuration = parentComp.AbilityDuration;
					_startDelay = parentComp._startDelay;
					Cooldown.CooldownTime = parentComp.Cooldown.CooldownTime;
				}
			}
			// Example: a delay of 0.5 and a duration of 1 give an end time of 1.5. If the cooldown
			// is shorter, the error is logged but the ability still runs.
			_endTime = _startDelay + _abilityDuration;
			if (_endTime > Cooldown.CooldownTime)
			{
				Debug.LogErrorFormat("Ability {0} has longer delay + duration than it's cooldown!", name);
				return;
			}
		}

		protected override void ActivateLogic(bool isFirstExecution, Networking.V2.Player.PlayerInputCommandInput input)
		{
			// Nothing starts on activation; the nested abilities start from InternalTick once the
			// delay has passed.
			return;
		}

		protected override void ActivateClientEffects(Networking.V2.Player.PlayerInputCommandInput input)
		{
			TryPlaySound(Types.AbilitySoundType.StartLoop, AbilityDuration);
		}

		/// <summary>
		/// check how much time we have until nested ability starts, then activate it
		/// </summary>
		protected override void InternalTick(bool isFirstExecution)
		{
			base.InternalTick(isFirstExecution);

			var timeLeft = ActiveTime;
			// Skips ticks with no active time and ticks still inside the start delay.
			if (timeLeft.Equals(0) || timeLeft < _startDelay)
			{
				return;
			}
			// Time at the previous fixed step. Example: with a delay of 0.5 and a step of 0.02, an
			// active time of 0.5 or 0.51 gives 0.48 or 0.49 here, both at or below 0.5, so the
			// start branch fires.
			var prevTimeLeft = Utils.FloatUtil.SafeFloatSubtraction(timeLeft, Time.fixedDeltaTime);
			if (prevTimeLeft <= _startDelay && timeLeft >= _startDelay)
			{
				SetRangeIndicatorForcfullyActive(true);
				if (_disablesAbilityInput)
				{
					// Input stays locked for the duration only, since the delay has already
					// passed.
					OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
						Types.TemporalStatModifierType.AbilityInputLock, _abilityDuration, 1);
				}
				TryActivateNestedBaseAbilities(isFirstExecution);
				return;
			}
			if (prevTimeLeft <= _endTime && timeLeft >= _endTime)
			{
				SetRangeIndicatorForcfullyActive(false);
				TryStopNestedBaseAbilities(isFirstExecution);
				return;
			}
			// No repeats when the interval is zero or once the end time is reached.
			if (_repeatInterval.Equals(0) || timeLeft >= _endTime)
			{
				return;
			}
			if (_startDelay > 0)
			{
				// Shifts both times so repeat intervals count from the moment the nested abilities
				// started, not from activation.
				timeLeft = Utils.FloatUtil.SafeFloatSubtraction(timeLeft, _startDelay);
				prevTimeLeft = Utils.FloatUtil.SafeFloatSubtraction(prevTimeLeft, _startDelay);
			}
			// A change in the count of whole intervals means an interval boundary was crossed.
			// Example: delay 0.5, interval 0.25, step 0.02 and active time 0.76 give shifted times
			// 0.24 and 0.26, which truncate to 0 and 1, so the nested abilities fire again.
			var currentCooldownTimer = (int)Utils.FloatUtil.SafeFloatDivision(prevTimeLeft, _repeatInterval);
			var newCooldownTimer = (int)Utils.FloatUtil.SafeFloatDivision(timeLeft, _repeatInterval);
			if (currentCooldownTimer != newCooldownTimer)
			{
				TryActivateNestedBaseAbilities(isFirstExecution);
			}
		}
	}
}
