/*
 * Puts the owning unit into the Shielded state for a configurable time between 0.1 and 10 seconds,
 * and on clients starts a looping sound for the same duration.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

[Skip]
[JsonObject(MemberSerialization.OptIn)]
public class PersonalShieldAbility : Assets.Scripts.Abilities.BaseAbility
{
    [Tooltip("How long will the unit be shielded")]
    [Range(0.1f, 10f)]
    [JsonProperty]
    [SerializeField] 
    private float _duration = 5f;

    protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
    {
        // Only the server adds the state, and only on the first execution, so re-executions of the
        // same input add nothing.
        if (!isServer || !isFirstExecution)
            return;

        OwningBaseUnit.StatesHandler.AddUnitState(UnitStateType.Shielded, this,OwningBaseUnit, _duration);
    }

    protected override void ActivateClientEffects(PlayerInputCommandInput input)
	{
		TryPlaySound(AbilitySoundType.StartLoop, _duration);
	}
}
