/*
 * Area-of-effect ability that gives each unit the base class reports in range the Shielded state
 * for _shieldDuration seconds, attributed to this ability and its owner. Range checks are lag
 * compensated. Clients show a zone effect sized by the sphere radius from the required
 * PhysicsCastData component.
 */
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Data;
using Assets.Scripts.Networking.V2.Player;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

[Skip]
[JsonObject(MemberSerialization.OptIn)]
[RequireComponent(typeof(PhysicsCastData))]
public class PersonalShieldAreaAbility : BaseAreaOfEffectAbility
{
    [Tooltip("The duration of shield to apply to all units in area")]
    [Range(0.1f, 5f)]
    [JsonProperty]
    [SerializeField]
    private float _shieldDuration;

    protected override bool ShouldLagCompensate
    {
        get { return true; }
    }

    protected override void ActivateLogicOnUnitInRange(BaseUnit unit)
    {
        unit.StatesHandler.AddUnitState(Assets.Scripts.Types.UnitStateType.Shielded, this,OwningBaseUnit, _shieldDuration);
    }

    protected override void ActivateClientEffects(PlayerInputCommandInput input)
    {
        base.ActivateClientEffects(input);

        EffectManager.Instance.InstantiateAndPlayEffect(EffectType.PersonalShieldZone, transform.position,PhysicsCastData.SphereRadius);
    }
}
