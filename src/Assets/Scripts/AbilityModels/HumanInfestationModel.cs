/*
 * Human infestation weapon visuals: assigns a ground collision plane to the listed particle
 * systems and scales post-activation particle speed with the ability's range.
 */
using UnityEngine;

namespace Assets.Scripts.AbilityModels
{
    public class HumanInfestationModel : BaseWeaponModel
    {
        [SerializeField]
        private ParticleSystem[] _particleSystemsRecieveGroundClipping;

        private const float MIN_PARTICLE_SPEED = 60;
        private const float MAX_PARTICLE_SPEED = 90;

        private const float MIN_ABILITY_RANGE = 35;
        private const float MAX_ABILITY_RANGE = 45.5f;

        public void SetGroundClippingPlanne(Transform groundClippingPlane)
        {
            foreach (var particleSystem in _particleSystemsRecieveGroundClipping)
            {
                particleSystem.collision.SetPlane(0, groundClippingPlane);
            }
        }

        public void SetActivationParticleSystemsSpeed(float range)
        {
            foreach (var particleSystem in _postActivationParticleSystems)
            {
                var main = particleSystem.main;
                // Linear map: 10.5 is 45.5 minus 35 and 30 is 90 minus 60, so range 35 gives 60,
                // 40.25 gives 75 and 45.5 gives 90. Nothing clamps it, so range 50 gives about
                // 102.9.
                main.startSpeedMultiplier = MIN_PARTICLE_SPEED + (((range - MIN_ABILITY_RANGE) / 10.5f) * 30);
            }
        }
    }
}
