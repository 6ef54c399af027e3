/*
 * Scores time spent on capture points, scaled by duration and by a separate modifier for each
 * case: capturing pays only monster units, and contesting pays only army units.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Score.Handlers
{
    public class CapturePointScoreHandler : BaseScoreHandler
    {
        public override void OnStartServer()
        {
            base.OnStartServer();
            Unit.EventHandler.CapturePointEffected += UnitOnCapturePointEffected;
        }

        private void UnitOnCapturePointEffected(BaseUnit target, bool isCapturing, float duration)
        {
            // && binds tighter than ||, so this skips a capturing unit that is not a monster or a
            // contesting unit that is not army.
            if (isCapturing && !Unit.Type.IsMonsterUnitType() || !isCapturing && !Unit.Type.IsArmyUnitType())
            {
                return;
            }

            var scoreModifyer = (isCapturing ? ScoreManager.MonsterCapturePointCaptureScoreModifier : ScoreManager.ArmyCapturePointContestScoreModifier);
            IncreaseScore(ScoreGainType.CapturePoint, duration * scoreModifyer);
        }
    }
}
