/*
 * Projectile that shows its particle trail only after a warmup and lets the trail linger after the
 * projectile ends. Each movement step measures progress through the warmup, starts the trail when
 * it crosses 1, then runs the base movement. Client cleanup detaches the trail and destroys it
 * after a delay.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    public class TrailTimedProjectile : TimedProjectile
    {
        [Tooltip("The particle system displaying the projectile's trail")]
        [SerializeField]
        private ParticleSystem _trailParticleSystem;

        protected float _timeFactor;
        protected float _lastTimeFactor;
        protected float _fireTime;

        [Tooltip("The duration to wait after the projectile is destroyed, before destroying the trail")]
        [SerializeField]
        private float _trailDestroyDelay = 1;
        [Tooltip("Projectile's warmup time.")]
        [SerializeField] [Range(0.2f, 2)]
        protected float _warmupTime = 1;

        protected override void MoveProjectile()
        {
            // Elapsed fixed time since firing as a fraction of warmup: with _warmupTime 0.5, half
            // a second after firing gives 1.
            _timeFactor = (Time.fixedTime - _fireTime) / _warmupTime;
            ShowProjectileTrail(_timeFactor, _lastTimeFactor);
            base.MoveProjectile();
            _lastTimeFactor = _timeFactor;
        }

        private void ShowProjectileTrail(float currentTimeFactor, float previousTimeFactor)
        {
            if (_trailParticleSystem == null) return;
            // Plays only when the factor has reached 1 and the previous step was at most 1, so the
            // trail starts near the warmup boundary rather than every step.
            if (currentTimeFactor < 1f || previousTimeFactor > 1) return;

            _trailParticleSystem.gameObject.SetActive(true);
            _trailParticleSystem.Play(true);
        }

        protected override void ClientVisualFinalization()
        {
            base.ClientVisualFinalization();
            if (_trailParticleSystem == null) return;

            Destroy(_trailParticleSystem.gameObject, _trailDestroyDelay);
            // Unparenting lets the trail outlive the projectile so its particles can finish before
            // the delayed Destroy removes it.
            _trailParticleSystem.transform.parent = null;
        }
        
        #region UNET

        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            var wrote = false;
            wrote |= base.OnSerialize(writer, forceAll);
            return wrote;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }

        #endregion
    }
}
