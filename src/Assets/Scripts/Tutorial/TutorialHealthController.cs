/*
 * Keeps a tutorial unit alive by reacting to its health changes. When its life ratio falls to or
 * below a floor, it restores health to that floor if life hit zero, optionally forces
 * regeneration, and makes the unit invulnerable for a set time. Setup must run first and hooks the
 * Damageable's HealthChanged event. Disable undoes the hook, clears invulnerability and destroys
 * the regeneration component.
 */
using UnityEngine;

namespace Tutorial
{
    public class TutorialHealthController : MonoBehaviour
    {
        private float _minimumAllowedHealthRatio;
        private float _invulnerabilityDuration;
        private bool _shouldForceRegeneration;
        private Damageable _damageable;
        private PassiveHealthRegeneration _passiveHealthRegeneration;

        /// <summary>
        /// Outside the tutorial, or without a Damageable, the component destroys itself. Forced
        /// regeneration is turned off when there is no PassiveHealthRegeneration component.
        /// </summary>
        public void Setup(float minimumAllowedHealthRatio, float invulernabilityDuration = 10.0f, bool shouldForceRegeneration = false)
        {
            if (!Assets.Scripts.Tutorial.TutorialFlowManager.IsTutorialActive)
            {
                Debug.LogError("Tried to Setup TutorialHealthController not in tutorial environment");
                Destroy(this);
                return;
            }

            _damageable = GetComponent<Damageable>();
            if (_damageable == null)
            {
                Debug.LogError("Unable to setup TutorialHealthController because there Damageable is null");
                Destroy(this);
                return;
            }

            _passiveHealthRegeneration = _damageable.GetComponent<PassiveHealthRegeneration>();
            _minimumAllowedHealthRatio = minimumAllowedHealthRatio;
            _invulnerabilityDuration = invulernabilityDuration;
            _shouldForceRegeneration = _passiveHealthRegeneration != null && shouldForceRegeneration;

            _damageable.HealthChanged += OnHealthChanged;
        }

        public void Disable()
        {
            // Cancels a pending SetVulnerable so it cannot fire after invulnerability is cleared
            // here.
            CancelInvoke();
            _damageable.HealthChanged -= OnHealthChanged;
            _damageable.SetInvulnerability(false);
            Destroy(_passiveHealthRegeneration);
            _passiveHealthRegeneration = null;
        }

        private void OnHealthChanged(Damageable damageable, float f)
        {
            // With a floor of 0.2, a ratio of 0.5 is ignored and 0.1 triggers protection with no
            // heal. At 0 the health is reset to 0.2 × StartingLife. The invulnerability check
            // stops repeated triggers during the protection window.
            if (damageable.LifeRatio > _minimumAllowedHealthRatio || damageable.IsInvulnerable)
            {
                return;
            }

            if (damageable.LifeRatio <= 0.0f)
            {
                damageable.SetHealth(_minimumAllowedHealthRatio * damageable.StartingLife, damageable.StartingLife);
            }

            if (_shouldForceRegeneration)
            {
                _passiveHealthRegeneration.ForceHealthRegenerationActivation();
            }

            _damageable.SetInvulnerability(true);
            // Calls SetVulnerable by name after the duration in seconds (10 by default).
            Invoke("SetVulnerable", _invulnerabilityDuration);
        }

        private void SetVulnerable()
        {
            _damageable.SetInvulnerability(false);
        }

        private void OnDestroy()
        {
            CancelInvoke();

            // _damageable is null when Setup never ran or destroyed the component early.
            if (_damageable == null)
            {
                return;
            }
            
            _damageable.HealthChanged -= OnHealthChanged;
        }
    }
}
