/*
 * Gives the owner a forward boost. Activation adds a ForwardBoosters temporal stat modifier
 * lasting _boostTime with strength _boostForce, and clients play the while-active particles and a
 * looping sound for the same time.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
[Skip]
public class BoostAbility : BaseAbility
{
	[JsonProperty]
	[SerializeField]
	private float _boostForce = 3;

	[JsonProperty]
	[SerializeField]
	private float _boostTime = 3;

	protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
	{
		OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.ForwardBoosters, _boostTime, _boostForce);
	}

	protected override void ActivateClientEffects(PlayerInputCommandInput input)
	{
		if (BaseAbilityModel != null)
		{
			// The model adds its own small buffer to this lifetime.
			BaseAbilityModel.SetLifetimeWhileActiveParticleSystems(_boostTime);
		}

		TryPlaySound(Assets.Scripts.Types.AbilitySoundType.StartLoop, _boostTime);
	}
}
