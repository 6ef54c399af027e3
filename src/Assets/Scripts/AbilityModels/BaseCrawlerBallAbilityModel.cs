/*
 * Drives the animator and particle effects of a crawler's ball form. Initialize stores the
 * monster's animator and hooks every OnEnterStateMachineBehaviour on it, so that entering the
 * state named by _spiningStateEnteredEventName plays the spinning particles. Subclasses override
 * PlayBallEnter to set animator flags before the shared trigger.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.AnimatorScripts;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using UnityEngine;

namespace Assets.Scripts.AbilityModels
{
    public class BaseCrawlerBallAbilityModel : BaseAbilityModel
    {
        [Tooltip("List of particle systems that require collision plane")]
        [SerializeField]
        private ParticleSystem[] _particleSystemsRequireClippingPlane;

        [Tooltip("Particle system plays when crawler in spining state")]
        [SerializeField]
        private ParticleSystem _spiningParticleSystem;

        [Tooltip("Spining particle system plays when animatior sends event with this name")]
        [SerializeField]
        private string _spiningStateEnteredEventName;

        private Animator _ownerMonsterAnimator;

        protected Animator OwnerMonsterAnimator { get { return _ownerMonsterAnimator; } }

        /// <summary>
        /// A null animator returns early, leaving the owner animator unset and subscribing to no
        /// behaviours.
        /// </summary>
        public virtual void Initialize(Animator ownedMonsterAnimator)
        {
            if (ownedMonsterAnimator == null)
            {
                return;
            }

            _ownerMonsterAnimator = ownedMonsterAnimator;
            // Each call to Initialize adds another subscription to every behaviour found.
            var behaviours = _ownerMonsterAnimator.GetBehaviours<OnEnterStateMachineBehaviour>();
            if (!behaviours.IsNullOrEmpty())
            {
                foreach (var behaviour in behaviours)
                {
                    behaviour.OnStateEnterAction += OnStateEnter;
                }
            }
        }

        /// <summary>
        /// Events with any other name are ignored, so only the configured spinning state starts the
        /// particles.
        /// </summary>
        private void OnStateEnter(string eventName)
        {
            if (eventName != _spiningStateEnteredEventName)
            {
                return;
            }

            PlaySpiningParticleSystems();
        }

        public virtual void PlayBallEnter()
        {
            _ownerMonsterAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.BallEnter);
        }

        public virtual void PlayBallExit()
        {
            _ownerMonsterAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.BallExit);
        }

        public virtual void PlaySpiningParticleSystems()
        {
            _spiningParticleSystem.Play();
        }

        public virtual void StopSpinningParticleSystems()
        {
            _spiningParticleSystem.Stop();
        }

        /// <summary>
        /// Puts the given transform in collision plane slot 0 of every listed particle system, so
        /// their particles collide with it.
        /// </summary>
        public virtual void SetGroundClippingPlane(Transform clippingPlaneTransform)
        {
            for (int i = 0; i < _particleSystemsRequireClippingPlane.Length; i++)
            {
                var ps = _particleSystemsRequireClippingPlane[i];
                ps.collision.SetPlane(0, clippingPlaneTransform);
            }
        }
    }
}
