/*
 * Drives a bruiser unit's model animator from UI sliders and play calls. Each frame it pushes the
 * attack-speed slider's value into the animator's AttackSpeed float. The other play methods fire
 * animator triggers looked up by parameter hash. Fire breath sets a bool, then clears it once a
 * wait based on the duration slider completes.
 */
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.UnitAnimations;
using RSG;
using UnityEngine;
using UnityEngine.UI;

public class BruiserAnimationsPlayer : UnitAnimationsPlayer {    
    [Tooltip("A speed multiplier that is applied to the attack animation")] [SerializeField] private Slider _attackSpeed;
    [Range(1, 15), Tooltip("The desired duration of the fire breath animation")] [SerializeField] private Slider _fireBreathDuration;

    private float AttackSpeed => _attackSpeed.value;

    protected override void Update() {
        base.Update();
        // This runs after base Update every frame, so moving the slider changes attack speed
        // straight away, even in the middle of an attack.
        TargetUnitModelAnimator.SetFloat("AttackSpeed", AttackSpeed);
    }

    public void PlaySmashAnimation() {
        TargetUnitModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Smash]);
    }

    public void PlayFirebreatheAnimation() {
        TargetUnitModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Fire], true);

        // The duration is read once, when the breath starts. Calling this again before it ends
        // starts a second wait, and the first wait to finish clears the bool for both.
        PromiseUtils.WaitFor(_fireBreathDuration.value)
            .Done(() => TargetUnitModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Fire], false));
    }

    public void PlayAttackAnimation() {
        TargetUnitModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Attack]);
    }

    public void PlaySpawnAnimation() {
        TargetUnitModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Spawn]);
    }

    public void PlayDieAnimation() {
        TargetUnitModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Die]);
    }
}
