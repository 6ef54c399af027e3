/*
 * Fires a crawler's animator triggers by parameter name. The crawl-ball move fires BallEnter at
 * once, and a coroutine fires BallExit after the given delay.
 */
using System.Collections;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.UnitAnimations;
using UnityEngine;

public class CrawlerAnimationsPlayer : UnitAnimationsPlayer {

    public void PlayCrawlBallAnimation(float spiningDuration) {
        TargetUnitModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.BallEnter);

        // The coroutine runs on this behaviour, so deactivating its GameObject or destroying it
        // before the delay ends means BallExit never fires.
        StartCoroutine(EndCrawlBall(spiningDuration));
    }

    private IEnumerator EndCrawlBall(float delay) {
        yield return new WaitForSeconds(delay);

        TargetUnitModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.BallExit);
    }

    public void PlayAttackAnimation() {
        TargetUnitModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Attack);
    }
    
    public void PlaySpawnAnimation() {
        TargetUnitModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Spawn);
    }

    public void PlayDieAnimation() {
        TargetUnitModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Die);
    }
}
