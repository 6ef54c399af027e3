/*
 * Wraps a CompositeDurationAbility. Activating the wrapper activates the wrapped composite, and
 * each wrapper tick also ticks it, so the composite's delay and repeat timeline runs inside this
 * ability's tick. The wrapper plays its own model's Play animation when it has a model.
 * CrawlballAbility looks this component up to get its models.
 */
using CobraNewtonsoft.Json;
using UnityEngine;
using Beebyte.Obfuscator;
using Assets.Scripts.Networking.V2.Player;

namespace Assets.Scripts.Abilities
{
	[Skip]
	[JsonObject(MemberSerialization.OptIn)]
	public class InverseCompositeDurationAbilityWrapper : BaseAbility
	{
		[Tooltip("The nested composite ability to wrap"), SerializeField]
		private CompositeDurationAbility _compositeDurationAbility;

		public CompositeDurationAbility CompositeDurationAbility
		{
			get { return _compositeDurationAbility; }
		}

		protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
		{
			// Only isFirstExecution is passed on; the input is not forwarded.
			_compositeDurationAbility.TryActivate(isFirstExecution);
		}

		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{
			if (BaseAbilityModel == null)
			{
				return;
			}
			BaseAbilityModel.ActivateAnimation(AnimatorConsts.AnimatorParameterName.Play);
		}

		protected override void InternalTick(bool isFirstExecution)
		{
			base.InternalTick(isFirstExecution);
			// The composite gets its ticks only through this call.
			_compositeDurationAbility.Tick(isFirstExecution);
		}
	}
}
