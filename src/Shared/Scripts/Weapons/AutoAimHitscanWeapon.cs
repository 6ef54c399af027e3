/*
 * Hitscan weapon whose hit test reads the target chosen by the sibling AutoAimComponent instead of
 * casting its own ray. CheckFireHit reports a hit only when that target is within FiringRange and
 * carries a Damageable; for lag-compensated shots it first forces a fresh scan.
 */
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using System;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    [JsonObject(MemberSerialization.OptIn)]
    [RequireComponent(typeof(AutoAimComponent))]
    [Skip]
    public class AutoAimHitscanWeapon
        : HitscanWeapon
    {
        AutoAimComponent _autoAimComponent;

        protected override void Awake()
        {
            base.Awake();

            _autoAimComponent = GetComponent<AutoAimComponent>();
        }

        /// <summary>
        /// The range check uses FiringRange without the component's scan buffer, so units found
        /// only in that extra band yield no hit.
        /// </summary>
        protected override bool CheckFireHit(bool didLagCompensate, out Vector3 hitPosition, out Damageable hitDamageable, out Vector3 hitFaceNormal)
        {
            if (_autoAimComponent == null)
            {
                throw new Exception(string.Format("No AutoAimComponent on Ability {0} on {1}", GetType().ToString(), name));
            }

            // Rescans against the rewound world rather than trusting a result that can be a full
            // scan interval old.
            if(didLagCompensate)
            {
                _autoAimComponent.ForceScanForRewindReplay();
            }

            if (_autoAimComponent.TargetedTransform != null &&
                _autoAimComponent.TargetDistance <= FiringRange)
            {
                hitDamageable = _autoAimComponent.TargetedTransform.GetComponent<Damageable>();
                hitPosition = _autoAimComponent.TargetedTransform.position;
            }
            else
            {
                hitDamageable = null;
                hitPosition = _autoAimComponent.HitPosition;
            }

            if (hitDamageable != null)
            {
                // Points from the owning unit toward the hit position and is not normalized.
                hitFaceNormal = hitPosition - OwningBaseUnit.transform.position;
            }
            else
            {
                hitPosition = hitFaceNormal = Vector3.zero;
            }

            return hitDamageable != null;
        }        
    }
}
