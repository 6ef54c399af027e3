/*
 * Gives Stun score proportional to stun duration, so 2 seconds scores twice ArmyStunScoreModifier,
 * tagged with the stunned unit's net id or 0 when it is absent.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Types;
using Assets.Scripts.Units.Controllers;

public class StunnedEnemyScoreHandler : BaseScoreHandler
{
    public override void OnStartServer()
    {
        base.OnStartServer();
        Unit.EventHandler.StunnedEnemy += OnStunnedEnemy;
    }

    private void OnStunnedEnemy(BaseUnit target, BaseAbility baseaAbility,  float duration)
    {
        IncreaseScore(ScoreGainType.Stun, duration * ScoreManager.ArmyStunScoreModifier, baseaAbility, (uint)(target == null ? 0 : target.netId.Value));
    }
}
