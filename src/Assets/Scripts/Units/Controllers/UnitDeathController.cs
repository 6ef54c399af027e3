/*
 * Plays a unit's death effects on clients. On client start it subscribes to the owner's
 * Damageable.Died event, and each death enables the child ragdoll and plays the configured clip at
 * the unit's position. Awake caches the ragdoll before any death can arrive. OnDestroy
 * unsubscribes so the damageable stops calling into a destroyed component.
 */
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Controllers
{
    public class UnitDeathController : BaseUnitController
    {
        [SerializeField]
        private AudioClip _deathAudioClip;

        public UnitRagdoll Ragdoll { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // Searches this object and its children. Ragdoll stays null when there is no
            // UnitRagdoll, and TryEnableRagdoll then does nothing.
            Ragdoll = GetComponentInChildren<UnitRagdoll>();
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            // The subscription is made in OnStartClient rather than Awake, so an instance that
            // never starts as a client does not react to Died.
            Owner.Damageable.Died += OnDiedOnClient;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // In some cases, it can throw a NOP.
            if (Owner != null && Owner.Damageable != null)
            {
                Owner.Damageable.Died -= OnDiedOnClient;
            }
        }

        private void OnDiedOnClient(Damageable damageable)
        {
            // The ragdoll is enabled before the sound is played, and each step checks its own
            // preconditions, so a missing ragdoll does not stop the sound.
            TryEnableRagdoll();
            TryPlayDeathSound();
        }

        [Client]
        void TryPlayDeathSound()
        {
            if (!NetworkClient.active)
            {
                // With no client running, the call logs this warning and returns, so a pure server
                // skips the effect.
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Controllers.UnitDeathController::TryPlayDeathSound()' called on server");
                return;
            }

            if (_deathAudioClip == null)
            {
                return;
            }

            // The volume comes from SoundManager's DeathSoundMultiplier, and the clip plays where
            // the unit stands at the moment of death.
            SoundManager.instance.PlayClipAtPoint(_deathAudioClip, transform.position, SoundManager.instance.DeathSoundMultiplier, 1f);
        }

        [Client]
        private void TryEnableRagdoll()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Controllers.UnitDeathController::TryEnableRagdoll()' called on server");
                return;
            }

            if (Ragdoll == null)
            {
                return;
            }

            Ragdoll.Animate();
        }
    }
}
