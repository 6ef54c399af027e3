/*
 * Replaces a single projectile explosion with a timed chain of explosions that steps forward along
 * the projectile's facing, each one smaller than the one before. Explode hands the chain to a
 * coroutine on a shared helper object and finalizes the client visual straight away. For each
 * step, the coroutine applies damage and runs server-side explosion handling. It calls
 * FinalizeDestruction only after the last step.
 */
using System.Collections;
using MideRel.Utils;
using UnityEngine;
using Assets.Scripts.Weapons;
using CobraNewtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class ClusterProjectile : TrailTimedProjectile
{
    [JsonProperty, Range(1f, 10f)]
    [SerializeField, Tooltip("The amount of followup explosions to spawn")]
    private int _explosionAmount = 3;

    [JsonProperty, Range(0f, 20f), SerializeField, Tooltip("The buffer distance to add between each explosion")]
    private float _explosionDistance = 7f;

    [JsonProperty, Range(0f, 1f), SerializeField, Tooltip("The delay between every consecutive explosion")]
    private float _explosionDelay = 0.5f;

    [JsonProperty, Range(0.1f, 1f), SerializeField, Tooltip("The size (in percent) of each consecutive explosion compared to the past one")]
    private float _explosionSizeDecrease = 0.7f;

    protected override void Explode(Collider other = null, bool showExplosionVisualIfNoCollision = true)
    {
        // Returns early once DidExplode reports true, so repeated calls do not start another
        // chain.
        if (DidExplode())
        {
            return;
        }

        // The coroutine is started on the helper object, not on this component, so it runs on that
        // object rather than on the projectile.
        JBMonoHelper.HelperGameObject.StartCoroutine(ClusterExplosion());
        ClientVisualFinalization();
    }

    private IEnumerator ClusterExplosion()
    {
        // With no weapon there is no damage data, and the chain ends without calling
        // FinalizeDestruction.
        if (Weapon == null)
        {
            yield break;
        }

        Vector3 explosionPosition = transform.position;           
        float blastRadius = Weapon.BlastRadius;
        for (int explosionIndex = 0; explosionIndex < _explosionAmount; explosionIndex++)
        {
            ExplosionLogic(explosionPosition, blastRadius, Weapon.Damage, Weapon.DamageLayerMask, BaseUnit, Weapon.DamageFulloffCurve);
            HandleExplosionServerSide(explosionPosition, blastRadius, showVisualExplosion: true);
            // The step is the current radius times _explosionDistance along transform.forward.
            // With radius 4 and the default 7, the second blast is 28 units ahead and the third is
            // 4*0.7*7 = 19.6 units beyond that.
            explosionPosition += transform.forward * blastRadius * _explosionDistance;
            blastRadius *= _explosionSizeDecrease;
            yield return new WaitForSeconds(_explosionDelay);
        }

        FinalizeDestruction();
    }
}
