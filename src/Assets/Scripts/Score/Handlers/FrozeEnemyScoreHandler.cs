/*
 * Gives Freeze score as slow time times slow amount times a modifier, so 3 seconds at 0.5 scores
 * 1.5 times ArmyFreezeScoreModifier; the target id is 0 when the target is missing.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Types;
using Assets.Scripts.Units.Controllers;

public class FrozeEnemyScoreHandler : BaseScoreHandler
{
    public override void OnStartServer()
    {
        base.OnStartServer();
        Unit.EventHandler.FrozeEnemy += OnFrozeEnemy;
    }

    private void OnFrozeEnemy(BaseUnit target, BaseAbility baseAbility, float slowTime, float slowAmount)
    {
        IncreaseScore(ScoreGainType.Freeze, slowTime * slowAmount * ScoreManager.ArmyFreezeScoreModifier, baseAbility, (uint)(target == null ? 0 : target.netId.Value));
    }
}
