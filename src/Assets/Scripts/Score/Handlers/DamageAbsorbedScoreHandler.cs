/*
 * Gives Shield score equal to absorbed damage times a fixed modifier, tagged with the net id of
 * the unit passed with the event, or 0 when there is none.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Types;
using UnityEngine;

public class DamageAbsorbedScoreHandler : BaseScoreHandler
{
    public override void OnStartServer()
    {
        base.OnStartServer();
        Unit.EventHandler.DamageAbsorbed += OnDamageAbsorbed;
    }

    private void OnDamageAbsorbed(BaseAbility baseAbility, float absorbedDamageAmount, BaseUnit baseUnit)
    {
        IncreaseScore(ScoreGainType.Shield, absorbedDamageAmount * ScoreManager.ArmyAbsorbedDamageScoreModifier, baseAbility, (uint)(baseUnit == null ? 0 : baseUnit.netId.Value));
    }
}
