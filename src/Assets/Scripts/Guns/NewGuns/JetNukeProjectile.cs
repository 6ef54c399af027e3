/*
 * Replaces the inherited spherical flight with a straight horizontal run toward the target at
 * launch height, while a curve sets the height. TweenSpherically fixes the start and target once
 * and tweens progress from 0 to 1 into ProjectileTweenProgress, which also turns the projectile to
 * face its motion.
 */
using Assets.Scripts.Utils;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Assets.Scripts.Weapons
{
    public class JetNukeProjectile : ArtilleryProjectile
    {
        [Tooltip("Y curve of the projectile")]
        [SerializeField]
        private AnimationCurve _projectileFallCurve;

        protected override System.Collections.IEnumerator TweenSpherically(float flightTime)
        {
            var startPosition = transform.position;
            // Copied once, so changes to the synced target during flight do not bend the path.
            var target = _targetSyncVar;
            
            yield return FastTween.Tween(0f, 1f, flightTime,progress => { ProjectileTweenProgress(progress, startPosition, target, Vector3.zero); });
        }

        protected override void ProjectileTweenProgress(float progress, Vector3 startPosition, Vector3 target, Vector3 center)
        {
            var currentPosition = transform.position;
            var targetVector = target;
            targetVector.y = startPosition.y;
            
            transform.position = Vector3.Lerp(startPosition, targetVector, progress) + center;

            var targetPosition = transform.position;
            // Height is launch height times the curve: launch y 40 with a curve value of 0.25
            // gives y 10.
            targetPosition.y = startPosition.y * _projectileFallCurve.Evaluate(progress);
            transform.position = targetPosition;

            if (isClient || !isServer)
            {
                if (progress < 1f)
                {
                    transform.forward = (targetPosition - currentPosition).normalized;
                }
            }
        }
    }
}
