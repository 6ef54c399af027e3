/*
 * Adds a warmup to a timed trail projectile: FireProjectile records the launch position and the
 * fired velocity as a target, CalculateVelocity scales that target by a curve until the time
 * factor passes 1, and UpdateProjectileAltitude drops the height below launch level by a second
 * curve during the same window.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
public class JetRocketProjectile : Assets.Scripts.Weapons.TrailTimedProjectile
{
    [Tooltip("Projectile's warmpup velocity")]
    [SerializeField]
    private AnimationCurve _warmupVelocityCurve;

    [Tooltip("Projectile's warmup descending")]
    [SerializeField]
    private AnimationCurve _projectileWarmupDescendingCurve;

    private Vector3 _targetVelocity;

    private Vector3 _initialPosition;

    protected override void FireProjectile()
    {
        base.FireProjectile();

        _initialPosition = transform.position;
        _targetVelocity = _velocity;

        // Set after the base call, on the fixed-step clock.
        _fireTime = Time.fixedTime;
    }

    private Vector3 CalculateVelocity(float timeFactor)
    {
        if (timeFactor > 1f)
        {
            return _targetVelocity;
        }
        else
        {
            return _targetVelocity * _warmupVelocityCurve.Evaluate(timeFactor);
        }
    }

    private void UpdateProjectileAltitude()
    {
        if (_timeFactor < 1f)
        {
            var initialY = _initialPosition.y;
            // The curve gives a drop, not a factor: launch y 10 with a curve value of 1.5 sets y
            // 8.5.
            var curvedY = initialY - _projectileWarmupDescendingCurve.Evaluate(_timeFactor);
        
            var currentPosition = transform.position;
            currentPosition.y = curvedY;
            transform.position = currentPosition;
        }
    }
}
