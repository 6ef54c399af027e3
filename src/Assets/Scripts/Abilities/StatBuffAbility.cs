/*
 * Targeted buff aimed at a unit chosen by the base class. The server gives allies the buff
 * modifiers and other units the debuff modifiers, each for BuffDuration and scaled by
 * BuffMultiplier, and marks the target Buffed. Enemy loot goblins take damage instead, and an
 * empty modifier list resets the cooldown without applying anything. Clients draw a beam from the
 * caster to the target and play a looping sound that stops on deactivation.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

[Skip]
[JsonObject(MemberSerialization.OptIn)]
public class StatBuffAbility : BaseBuffAbility
{
    [SerializeField]
    [JsonProperty]
    private UnitTemporalStatModifier[] _buffEffects;

    [SerializeField]
    [JsonProperty]
    private UnitTemporalStatModifier[] _debuffEffects;
    
    [Tooltip("Desired offset of the effect (used to bring it over terrain geometry")]
    [SerializeField] 
    private float _effectHeightOffset = 1;

    protected override bool InternalShouldIgnoreEvaluationFunction(Transform targetToCheck, BaseUnit unit)
    {
        // Units whose buff state is already active are skipped as targets.
        return unit.BuffStateHandler.IsStateActive;
    }

    protected override void ActivateServerBuffLogic(BaseUnit targettedUnit)
    {
        if (OwningBaseUnit.IsAlliedWith(targettedUnit))
        {
            ApplyBuff(targettedUnit, true, _buffEffects);
        }
        else
        {
            ApplyBuff(targettedUnit,false, _debuffEffects);
        }
    }

    private void ApplyBuff(BaseUnit targettedUnit, bool isAlly, UnitTemporalStatModifier[] buffEffects)
    {
        if(buffEffects == null || buffEffects.Length == 0)
        {
            // With nothing to apply, the cooldown is reset so the use is not charged.
            Cooldown.Reset();
            return;
        }

        // loot goblins do damage instead of buffing, deal 40% of loot goblin's life
        if (!isAlly && targettedUnit.Type == UnitType.LootGoblin)
        {
            DamageManager.ApplyDamage(OwningAbility, OwningBaseUnit, targettedUnit.Damageable, targettedUnit.Damageable.StartingLife * .4f);
            return;
        }

        // The state, the modifiers and the registration below apply to both allies and enemies.
        targettedUnit.StatesHandler.AddUnitState(UnitStateType.Buffed, this,OwningBaseUnit, BuffDuration);

        foreach (UnitTemporalStatModifier unitTemporalStatModifier in buffEffects)
        {
            targettedUnit.TemporalStatModifiers.AddTemporalStatModifier(unitTemporalStatModifier.StatModifierType,
                BuffDuration, unitTemporalStatModifier.Modifier * BuffMultiplier);
        }

        if (OwningBaseUnit != null)
            OwningBaseUnit.EventHandler.RegisterBuffedAlly(targettedUnit, this, BuffDuration);
    }

    protected override void ActivateClientEffects(PlayerInputCommandInput input)
    {
        base.ActivateClientEffects(input);

        if (AutoAimComponent == null ||
            AutoAimComponent.TargetedTransform == null || OwningBaseUnit == null || OwningBaseUnit.VisualController.BaseUnitModel == null)
            return;

        var thisUnitModel = AutoAimComponent.TargetedTransform.GetComponentInChildren<BaseUnitModel>();
        if(thisUnitModel == null)
            return;

        // The beam starts above the caster model by _effectHeightOffset and ends above the target
        // by the larger of that offset and the target's own height. Example: with offset 1, a
        // target at y 0.5 gives an end point at y 1.5, and a target at y 3 gives y 6.
        EffectManager.Instance.SpawnFromToEffect(EffectType.BuffBeam, OwningBaseUnit.VisualController.BaseUnitModel.transform.position + Vector3.up * _effectHeightOffset, thisUnitModel.transform.position + Vector3.up * Mathf.Max(_effectHeightOffset, thisUnitModel.transform.position.y));
        
        TryPlaySound(AbilitySoundType.StartLoop);
    }

    protected override void DeactivateClientEffects()
    {
        TryPlaySound(AbilitySoundType.EndLoop);
    }
}
