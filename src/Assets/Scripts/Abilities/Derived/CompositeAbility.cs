/*
 * Groups several abilities under one. Start makes each nested ability share this ability's owner
 * and network identity and records this as its owning ability. Activation force-activates them
 * all, and each InternalTick ticks them as well. The client effect holds the Fire bool on the
 * model for the longest start delay plus the longest duration among nested
 * CompositeDurationAbility entries.
 */
using System.Linq;
using Beebyte.Obfuscator;
using Assets.Scripts.Networking.V2.Player;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	[JsonObject(MemberSerialization.OptIn)]
	[Skip]
	public class CompositeAbility : BaseAbility
	{
		[Tooltip("An array of abilities to be aggregated under this composite ability")]
		[SerializeField]
		private BaseAbility[] _baseAbilities;

		public BaseAbility[] Abilities
		{
			get
			{
				return _baseAbilities;
			}
		}

		protected override void Start()
		{
			base.Start();
			// An empty array only logs an error here; the other loops in this class also treat it
			// as nothing to do.
			if (_baseAbilities.Length == 0)
			{
				Debug.LogErrorFormat("No Base Abilities configured under composibile ability: {0}", gameObject.name);
				return;
			}

			for (int i = 0; i < _baseAbilities.Length; ++i)
			{
				BaseAbility baseAbility = _baseAbilities[i];
				baseAbility.OverrideOwner(OwningBaseUnit, false);
				baseAbility.OverrideOwningNetworkIdentity(OwningNetworkIdentity);

				baseAbility.SetOwningAbility(this);
			}
		}

		protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
		{
			TryActivateNestedBaseAbilities(isFirstExecution);
		}

		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{
			if(BaseAbilityModel == null)
			{
				return;
			}

			var compositeDurationAbilities = _baseAbilities.Where(ability => ability is CompositeDurationAbility).ToList();
			float duration = 0;
			float startDelay = 0;
			if (compositeDurationAbilities.Count > 0)
			{
				// The two maxima are taken separately: with one entry of duration 2 and delay 0.5
				// and another of duration 1 and delay 1, the bool is held for 1 + 2 = 3 s.
				duration = compositeDurationAbilities.Max(ability => ((CompositeDurationAbility)ability).AbilityDuration);
				startDelay = compositeDurationAbilities.Max(ability => ((CompositeDurationAbility)ability).StartDelay);
			}
			// With no duration entries both values stay 0, so no deactivation is scheduled and the
			// bool stays set.
			BaseAbilityModel.ActivateAnimation(AnimatorConsts.AnimatorParameterName.Fire, isBoolParameter: true, duration: (startDelay + duration));
		}

		protected virtual void TryActivateNestedBaseAbilities(bool isFirstExecution)
		{
			if (_baseAbilities.Length == 0)
			{
				return;
			}

			for (int i = 0; i < _baseAbilities.Length; ++i)
			{
				BaseAbility ability = _baseAbilities[i];
				// Nested abilities are activated with no input, so they must handle a null
				// PlayerInputCommandInput.
				ability.ForceActivate(isFirstExecution, null);
			}
		}

		protected virtual void TryStopNestedBaseAbilities(bool isFirstExecution)
		{
			if (_baseAbilities.Length == 0)
			{
				return;
			}

			for (int i = 0; i < _baseAbilities.Length; ++i)
			{
				BaseAbility ability = _baseAbilities[i];
				ability.StopLogic(isFirstExecution);
			}
		}

		protected override void InternalTick(bool isFirstExecution)
		{
			base.InternalTick(isFirstExecution);

			foreach (var ability in Abilities)
			{
				// Ticks each nested ability after this one's own tick, in array order.
				ability.Tick(isFirstExecution);
			}
		}
	}
}
