/*
 * Turns the flamethrower into a fixed-length burst. One fire input starts a coroutine that waits a
 * start delay, then runs the inherited FireLogic and client effects once per damage interval. It
 * stops when the duration is used up or the owner dies. No deactivation check is set up; the
 * coroutine itself clears IsCurrentlyActive when the full duration has run.
 */
using System.Collections;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class DurationFlamethrowerWeapon : FlamethrowerWeapon
    {
        [SerializeField, Tooltip("The duration of the flamethrower"), JsonProperty]
        private float _duration = 4f;

        [JsonProperty, SerializeField, Tooltip("The tick damage interval")]
        private float _damageInterval = 0.1f;

        [Tooltip("The delay before we start the flamethrower"), SerializeField, JsonProperty]
        private float _startDelay = 1;

        public float Duration
        {
            get
            {
                return _duration;
            }
        }

        public float StartDelay
        {
            get
            {
                return _startDelay;
            }
        }

        /// <summary>
        /// isFirstExecution is ignored, and each call starts its own coroutine.
        /// </summary>
        protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
        {
            StartCoroutine(FireDamageInterval(input, _startDelay));
        }

        /// <summary>
        /// The body is empty, so no deactivation check is set up here; the coroutine decides when
        /// the burst ends.
        /// </summary>
        protected override void SetupAbilityDeactivationCheck()
        {
        }

        private IEnumerator FireDamageInterval(PlayerInputCommandInput input, float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            float time = 0;
            while (time < _duration)
            {
                // Stops early and turns the effects off when the owning unit is no longer alive.
                if (!OwningBaseUnit.Damageable.IsAlive)
                {
                    DeactivateClientEffects();
                    yield break;
                }

                float intervalStartTime = Time.time;
                // Damage runs on the server and on the client that owns the unit; other clients
                // only show effects.
                if (isServer || (isClient && OwningBaseUnit.IsMine))
                {
                    FireLogic(input);
                }
                
                if (isClient)
                {
                    ActivateClientEffects();
                }

                yield return new WaitForSeconds(_damageInterval);
                // Elapsed time is measured rather than adding _damageInterval, so frame overshoot
                // counts. With duration 4 and interval 0.1 this gives about 40 ticks, and fewer
                // when waits run long.
                time += Time.time - intervalStartTime;
            }

            IsCurrentlyActive = false;
        }
    }
}
