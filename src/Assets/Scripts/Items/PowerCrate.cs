/*
 * Handles an army unit touching a networked pickup crate and hands that unit a fixed set of timed
 * stat modifiers. Both sides record a local spawn time and ignore touches until the activation
 * delay has passed. Clients only play the picked-up animation. The server applies the buffs once
 * per unit and reports the longest buff duration to the owner's event handler. It counts uses and
 * destroys the crate across the network after the picked-up animation time.
 */
namespace Assets.Scripts.Items
{
    using System.Collections;
    using System.Collections.Generic;
    using Beebyte.Obfuscator;
    using CobraNewtonsoft.Json;
    using Units;
    using UnityEngine;
    using UnityEngine.Networking;
    using Utils;
    using Weapons;

    /// <summary>
    /// A power crate that when used triggers a set of temporal stat modifiers.
    /// </summary>
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class PowerCrate : BaseSpawnable
    {
        /// <summary>
        /// Measured from the local spawn time; a crate spawned at Time.time 10 ignores every touch
        /// until 12.36.
        /// </summary>
        [Tooltip("Delay before the crate can be picked up (the duration of spawn animation)")]
        [Range(0f, 5f)]
        [SerializeField]
        private float _activationDelay = 2.36f;

        /// <summary>
        /// With opt-in JSON serialization, only _buffEffects and _uses are written to JSON; the
        /// other fields are inspector-only or runtime state.
        /// </summary>
        [JsonProperty]
        [SerializeField]
        private UnitTemporalStatModifier[] _buffEffects;

        /// <summary>
        /// Number of successful applications before the crate stops reacting to touches.
        /// </summary>
        [JsonProperty]
        [Range(1, 10)]
        [SerializeField]
        private int _uses;

        [Tooltip("The object's animator. used to trigger picked up animation")]
        [SerializeField]
        private Animator _animator;

        [Tooltip("The duration of the picked up animation")]
        [SerializeField]
        private float _pickedUpAnimationDuration;

        /// <summary>
        /// Set once _timesUsed reaches _uses; after that, OnTriggerEnter returns before any
        /// animation or buff work.
        /// </summary>
        private bool _wasApplied;
        private int _timesUsed;
        private float _spawnTime;
        /// <summary>
        /// Units already buffed by this crate, so repeated or lingering contacts from one unit add
        /// nothing more.
        /// </summary>
        private List<BaseUnit> _appliedUnits;

        public override void OnStartServer()
        {
            base.OnStartServer();

            SetRandomRotation();

            // The list is created only on the server; clients never read it because OnTriggerEnter
            // returns at the isServer check before reaching it.
            _appliedUnits = new List<BaseUnit>();
            
            SetSpawnTime();
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // Clients keep their own spawn time so the activation gate runs on their local clock
            // as well.
            SetSpawnTime();
        }

        private void SetSpawnTime()
        {
            _spawnTime = Time.time;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (Time.time < _spawnTime + _activationDelay)
            {
                return;
            }
            
            if (_wasApplied)
            {
                return;
            }

            var baseUnit = other.GetComponent<BaseUnit>();

            if (baseUnit == null)
            {
                Debug.LogError("Powercrate collision with non base unit!");
                return;
            }

            if (!baseUnit.Type.IsArmyUnitType())
            {
                Debug.LogError("Powercrate collision with non army unit!");
                return;
            }

            // Runs before the server check, so on a host and on pure clients alike the animation
            // starts on any valid army unit contact.
            if (WelrenexNetworkManager.IsClient && _animator != null)
            {
                _animator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Pickedup]);
            }

            if (!isServer)
            {
                return;
            }
            
            if (_appliedUnits.Contains(baseUnit))
            {
                return;
            }

            // Tracks the longest buff; for durations 5 and 8 the owner is told 8, and an empty
            // effect array reports 0.
            var maxDuration = 0f;

            _appliedUnits.Add(baseUnit);

            foreach (var buffEffect in _buffEffects)
            {
                baseUnit.TemporalStatModifiers.AddTemporalStatModifier(buffEffect.StatModifierType, buffEffect.Duration, buffEffect.Modifier);

                if (buffEffect.Duration > maxDuration)
                {
                    maxDuration = buffEffect.Duration;
                }
            }

            if (Owner != null)
            {
                Owner.EventHandler.RegisterBuffedAlly(baseUnit, BaseAbility, maxDuration);
            }

            _timesUsed++;

            // With _uses 2, the first unit raises _timesUsed to 1 and the second raises it to 2,
            // which disables the crate.
            if (_timesUsed >= _uses)
            {
                _wasApplied = true;
            }

            // The delay lets the picked-up animation play before the object is removed on all
            // clients; it is scheduled after each successful application.
            StartCoroutine(DelayedNetworkServerDestroy(_pickedUpAnimationDuration));
        }

        private void SetRandomRotation()
        {
            // Only the yaw is randomized, so the crate stays upright.
            var randomYRotation = UnityEngine.Random.Range(0f, 360f);
            transform.rotation = Quaternion.Euler(new Vector3(0f, randomYRotation, 0f));
        }

        private IEnumerator DelayedNetworkServerDestroy(float delay)
        {
            yield return new WaitForSeconds(delay);
            NetworkServerDestroy();
        }

        private void NetworkServerDestroy()
        {
            NetworkServer.Destroy(gameObject);
        }
    }
}
