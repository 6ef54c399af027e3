/*
 * Enters ball form with the IsCrawlBall animator flag set true, then fires the shared BallEnter
 * trigger.
 */
using Assets.Scripts.Utils;

namespace Assets.Scripts.AbilityModels
{
    public class CrawlBallAbilityModel : BaseCrawlerBallAbilityModel
    {
        public override void PlayBallEnter()
        {
            OwnerMonsterAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.IsCrawlBall, true);
            base.PlayBallEnter();
        }
    }
}
