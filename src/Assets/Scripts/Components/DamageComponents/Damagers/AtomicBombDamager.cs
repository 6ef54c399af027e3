using System.Collections;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.Damage
{
    public static class AtomicBombDamager
    {
        /// <summary>
        /// Run the blast iteratively, each with increased radius starting with the specified radius.
        /// </summary>
        /// <param name="iterationDelay">The delay between each of the iterations.</param>
        /// <param name="explosionIterations">How many blasts to run.</param>
        /// <param name="iterationRadiusIncreasePercent">The percent to increase the radius in every iteration.</param>
        public static IEnumerator Damage(BaseAbility ability, Vector3 blastCenterPosition, float blastRadius, float explosionDamage, int explosionIterations,
            float iterationRadiusIncreasePercent, float iterationDelay, int? damageMask = null, BaseUnit damager = null,
            AnimationCurve damageFalloffCurve = null)
        {
            // All three values must be positive. Otherwise it logs and ends without applying any
            // damage.
            if (explosionIterations <= 0 || iterationRadiusIncreasePercent <= 0 || iterationDelay <= 0)
            {
                Debug.LogErrorFormat("Invalid arguemnts for atomic bomb damage: Iterations: {0} Radius increase: {1} Delay: {2}", explosionIterations, iterationRadiusIncreasePercent, iterationDelay);
                yield break;
            }

            for (int iterationIndex = 0; iterationIndex < explosionIterations; iterationIndex++)
            {
                // The radius grows linearly from the base, not compounded, and the percent is a
                // fraction. With radius 10 and 0.5, the blasts are 10, 15 and 20.
                float radius = blastRadius + blastRadius * iterationIndex * iterationRadiusIncreasePercent;
                DamageManager.ApplyExplosiveDamage(ability, blastCenterPosition, radius, explosionDamage, damageMask, damager, damageFalloffCurve);
                // The delay also follows the last blast, so the coroutine finishes one delay after
                // the final damage.
                yield return new WaitForSeconds(iterationDelay);
            }
        }
    }
}
