/*
 * Enters ball form with the IsCrawlBall animator flag set false, then fires the shared BallEnter
 * trigger.
 */
using Assets.Scripts.Utils;

namespace Assets.Scripts.AbilityModels
{
    public class RollBallAbilityModel : BaseCrawlerBallAbilityModel
    {
        public override void PlayBallEnter()
        {
            OwnerMonsterAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.IsCrawlBall, false);
            base.PlayBallEnter();
        }
    }
}
