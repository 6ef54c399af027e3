/*
 * A hitscan weapon that shows one continuous beam instead of bullet effects: FireFx turns the beam
 * on and starts the loop sound, NoActivation and StopLogic turn it off and end the loop, and each
 * client tick stretches the beam to the first obstacle within firing range.
 */
using Beebyte.Obfuscator;
using Assets.Scripts.Types;
using CobraNewtonsoft.Json;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Assets.Scripts.Weapons
{
    [Beebyte.Obfuscator.Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class LaserWeapon : HitscanWeapon
    {
        [Tooltip("The laser beam")]
        [SerializeField]
        private GameObject _laserBeam;

        protected override bool ShouldLagCompensate => true;

        public override void NoActivation(bool isFirstExecution)
        {
            base.NoActivation(isFirstExecution);
            TryShutLaserBeam();
        }

        public override void StopLogic(bool isFirstExecution)
        {
            base.StopLogic(isFirstExecution);
            TryShutLaserBeam();
        }

        protected override void FireFx(Vector3 position, Damageable hitDamageable = null, Vector3 hitFaceNormal = default(Vector3))
        {
            TryActivateLaserBeam();
            TryPlaySound(AbilitySoundType.StartLoop);
        }

        protected override void InternalTick(bool isFirstExecution)
        {
            base.InternalTick(isFirstExecution);

            if (!isClient)
            {
                return;
            }

            UpdateLaserEndPointFX();
        }

        private void TryActivateLaserBeam()
        {
            if (_laserBeam.activeSelf)
            {
                return;
            }
            
            enabled = true;
            _laserBeam.SetActive(true);
        }

        private void TryShutLaserBeam()
        {
            // Returning when already off keeps the end-loop sound from playing twice.
            if (!_laserBeam.activeSelf)
            {
                return;
            }
            
            _laserBeam.SetActive(false);
            enabled = false;
            TryPlaySound(AbilitySoundType.EndLoop);
        }

        /// <summary>
        /// Beam length in world units per unit of z scale.
        /// </summary>
        private const float LASER_LENGTH_SCALE_FACTOR = 10;
        
        private void UpdateLaserEndPointFX()
        {
            if (!_laserBeam.activeSelf)
            {
                return;
            }

            // Full range unless the ray below hits something nearer.
            var currentFiringRange = FiringRange;
            
            RaycastHit hit;
            // Aimed along the weapon's forward rather than the scattered fire direction, with its
            // own layer mask.
            if (Physics.Raycast(FiringPoint.position, transform.forward, out hit, FiringRange, 587858176))
            {
                currentFiringRange = Vector3.Distance(FiringPoint.position, hit.point);
            }

            // A hit 25 units away sets z scale to 25 / 10 = 2.5; x and y are kept.
            _laserBeam.transform.localScale = new Vector3(_laserBeam.transform.localScale.x, _laserBeam.transform.localScale.y, currentFiringRange / LASER_LENGTH_SCALE_FACTOR);
        }
    }
}
