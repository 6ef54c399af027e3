/*
 * Awards Boost score on the server for buffing other units. Each buff gives a score scaled by its
 * duration. The unit also gets a share of the damage a buffed unit deals while the buff lasts,
 * tracked by subscribing to that unit's damage event between the buff's start and end.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Units.Controllers;

public class BuffedAllyScoreHandler : BaseScoreHandler
{
    public override void OnStartServer()
    {
        base.OnStartServer();
        Unit.EventHandler.BuffedAlly += OnBuffedAlly; 

        Unit.EventHandler.BuffedOther += OnBuffedOther;
    }

    private void OnBuffedOther(BaseUnit otherUnit, bool started)
    {
        // The subscription lasts only while the buff is active; a second start without an end
        // would subscribe twice and count that damage twice.
        if (started)
        {
            otherUnit.EventHandler.BuffedDamageInflicted += OnBuffedDamageInflicted;
        } else
        {
            otherUnit.EventHandler.BuffedDamageInflicted -= OnBuffedDamageInflicted;
        }
    }

    private void OnBuffedDamageInflicted(BaseAbility ability, float damage, BaseUnit damager)
    {
        IncreaseScore(ScoreGainType.Boost, damage * ScoreManager.ArmyBuffedDamageScoreModifier, ability, (uint)(damager == null ? 0 : damager.netId.Value));
    }

    private void OnBuffedAlly(BaseUnit target, BaseAbility baseaAbility,  float duration)
    {
        var hasModifier = false;
        foreach (var modifier in target.TemporalStatModifiers.TemporalStatModifiers)
        {
            if (modifier.StatModifierType != TemporalStatModifierType.DamageDone)
            {
                hasModifier = true;
                break;
            }
        }
        // The buff scores only when the target has at least one temporal modifier whose type is
        // not DamageDone.
        if (!hasModifier)
        {
            return;
        }

        IncreaseScore(ScoreGainType.Boost, duration * ScoreManager.ArmyBoostScoreModifier, baseaAbility, target.netId.Value);
    }
}
