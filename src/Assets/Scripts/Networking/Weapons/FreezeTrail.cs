/*
 * A server-side trail trigger that slows what it touches: Init stores the slow amount and
 * duration, then each activation adds a temporary speed modifier with them to the collider's
 * BaseUnit and plays a slow-area effect on clients at the trail's position.
 */
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    public class FreezeTrail : BaseActivator
    {
        private float _speedReductionAmount;
        private float _speedReductionTime;

        /// <summary>
        /// Call before any activation; until then both values are zero.
        /// </summary>
        [Server]
        public void Init(float speedReductionAmount, float speedReductionTime)
        {
            _speedReductionTime = speedReductionTime;
            _speedReductionAmount = speedReductionAmount;
        }

        [Server]
        protected override void Activate(Collider other)
        {
            ApplySlowEffect(other);

            var effectManager = EffectManager.Instance;
            if (effectManager != null)
            {
                // The effect plays even when the collider had no BaseUnit to slow.
                effectManager.PlayEffectOnClients(EffectType.SlowArea, transform.position, 1f, 0, default(NetworkInstanceId));
            }
        }

        [Server]
        private void ApplySlowEffect(Collider other)
        {
            var baseUnit = other.GetComponent<BaseUnit>();
            
            if (baseUnit == null)
            {
                return;
            }
            
            baseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Speed, _speedReductionTime, _speedReductionAmount);
        }
    }
}
