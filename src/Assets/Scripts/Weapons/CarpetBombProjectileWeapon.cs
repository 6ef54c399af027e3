/*
 * Runs a carpet-bomb ability that lifts the owning unit's model into the air, fires the inherited
 * rocket barrage and lowers the model again. FireWeapon turns off the unit's collider for the
 * whole ability and, on the server or the owning client, arms the barrage and locks ability input.
 * ActivateClientEffects plays the climb, hover and descent on the model. TotalAbilityDuration ties
 * the collider timing, the input lock and the soaring sequence to the same span.
 */
using System.Collections;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
[Skip]
public class CarpetBombProjectileWeapon : RocketBarrageProjectileWeapon
{
    [Tooltip("The height from the floor at which the bomb should explode, if it hadn't collided with a valid target")]
    [SerializeField] private float _detonationHeight;

    [SerializeField, Tooltip("The soaring height of the unit while ability is active")]
    private float _soarHeight = 2.5f;

    [SerializeField, Tooltip("The desired ascention tween duration")]
    private float _ascensionDuration = 0.7f;

    [SerializeField, Tooltip("The actual ascention clip duration")]
    private float _ascensionClipDuration = 1.9166666f;

    [SerializeField, Tooltip("The desired descention tween duration")]
    private float _descensionDuration = 0.6f;

    [SerializeField, Tooltip("The actual descention clip duration")]
    private float _descensionClipDuration = 1.7833333f;

    private float _initialModelHeight;
    private Collider _unitCollider;
    private float _adjustedFireSpeed;

    private float TotalFiringDuration
    {
        get
        {
            // Time spent hovering while rockets fire; for example, 0.2 s between rockets times 5
            // rockets gives 1.0 s.
            return DelayBetweenRockets * RocketAmountToFire;
        }
    }

    private float TotalAbilityDuration
    {
        get
        {
            // With the example above and the default durations, 1.0 + 0.7 + 0.6 gives 2.3 s.
            return DelayBetweenRockets * RocketAmountToFire + _ascensionDuration + _descensionDuration;
        }
    }

    public override float FireSpeed
    {
        get
        {
            return _adjustedFireSpeed;
        }
    }

    protected override void Start()
    {
        base.Start();

        _unitCollider = OwningBaseUnit.GetComponent<Collider>();
        // The speed is set so a projectile falls from the firing point, raised by the soar height,
        // down to the detonation height within its maximum lifetime. For example, (1 + 2.5 - 0.5)
        // / 3 gives 1.
        _adjustedFireSpeed = (FiringPoint.position.y + _soarHeight - _detonationHeight) / MaximumProjectileLifetime;
    }

    protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
    {
        // The collider toggles run before the early return, so they happen on every execution. It
        // is turned off after a zero-second wait and turned back on once the full ability duration
        // has passed.
        StartCoroutine(HandleColliderDelayed(false, 0));
        StartCoroutine(HandleColliderDelayed(true, TotalAbilityDuration));

        if (!isFirstExecution || OwningBaseUnit == null || (!isServer && OwningBaseUnit != null && !OwningBaseUnit.IsMine))
        {
            return;
        }

        // Only the first execution on the server or on the owner's client reaches this point and
        // arms the barrage.
        _remainingProjectilesToFire = RocketAmountToFire;
        // The timer is seeded with the ascension duration, the same length as the climb tween in
        // HandleSoaring.
        _timer = _ascensionDuration;
        enabled = true;
        OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.AbilityInputLock, TotalAbilityDuration);
    }

    private IEnumerator HandleSoaring()
    {
        if (OwningBaseUnit == null || OwningBaseUnit.VisualController.Model == null || !OwningBaseUnit.VisualController.Model.transform || OwningBaseUnit.VisualController.ModelAnimator == null)
        {
            yield break;
        }

        _initialModelHeight = OwningBaseUnit.VisualController.Model.transform.position.y;
        Transform model = OwningBaseUnit.VisualController.Model;
        // Scales the animator so the full clip fits the tween; with the defaults, 1.9166666 / 0.7
        // is about 2.74.
        OwningBaseUnit.VisualController.ModelAnimator.speed = _ascensionClipDuration / _ascensionDuration;
        OwningBaseUnit.VisualController.ModelAnimator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Ascend]);
        yield return FastTween.Tween(_initialModelHeight, _initialModelHeight + _soarHeight, _ascensionDuration, (value) => model.position = new Vector3(model.position.x, value, model.position.z), TweenEases.EaseType.easeInOutQuad);
        // Hovers for the firing span, so the descent ends at the same time the collider is turned
        // back on.
        yield return new WaitForSeconds(TotalFiringDuration);
        OwningBaseUnit.VisualController.ModelAnimator.speed = _descensionClipDuration / _descensionDuration;
        OwningBaseUnit.VisualController.ModelAnimator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Descend]);
        yield return FastTween.Tween(_initialModelHeight + _soarHeight, _initialModelHeight, _descensionDuration, (value) => model.position = new Vector3(model.position.x, value, model.position.z), TweenEases.EaseType.easeInOutQuad);
    }

    protected override void ActivateClientEffects(PlayerInputCommandInput input)
    {
        StartCoroutine(HandleSoaring());
        base.ActivateClientEffects(input);
    }

    protected override void SetRocketForward(RocketBarrageProjectile projectile, float currentAngle = 0)
    {
        // currentAngle is ignored, so every rocket takes the unit's current heading.
        projectile.SetRocketForward(OwningBaseUnit.transform.rotation.eulerAngles);
    }

    private IEnumerator HandleColliderDelayed(bool enable, float delay)
    {
        yield return new WaitForSeconds(delay);
        _unitCollider.enabled = enable;
    }
}
