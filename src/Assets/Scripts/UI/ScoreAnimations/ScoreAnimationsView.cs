using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Assets.Scripts.Utils.ObjectPool;
using Cobra.Scripts.UI.Leaderboards;
using UnityEngine;

namespace Assets.Scripts.UI.ScoreAnimations
{
    /// <summary>
    /// Screen view that spawns pooled score animations and exposes the particle emission settings.
    /// </summary>
    public class ScoreAnimationsView : BaseScreenView
    {
        /// <summary>
        /// The prefab for the flying text object
        /// </summary>
        [SerializeField]
        [Tooltip("The prefab for the flying text object")]
        private ScoreAnimationObject _scoreAnimationObjectPrefab;

        /// <summary>
        /// Amount of score needed to spawn a score particle
        /// </summary>
        [Range(100, 1000)]
        [Tooltip("Amount of score needed to spawn a score particle")]
        [SerializeField]
        private float _scoreAmountToEmitParticle = 300;

        /// <summary>
        /// The maximum amount of score particles to attempt to spawn from a single spawn event
        /// </summary>
        [Range(1, 50)]
        [Tooltip("The maximum amount of score particles to attempt to spawn from a single spawn event")]
        [SerializeField]
        private int _maxParticlesToEmit = 50;

        /// <summary>
        /// The spawn delay between each particle
        /// </summary>
        [Range(0, 0.2f)]
        [Tooltip("The spawn delay between each particle")]
        [SerializeField]
        private float _particleEmittionDelay = 0.02f;

        /// <summary>
        /// The base duration for the animation of score from source to self
        /// </summary>
        [SerializeField]
        [Tooltip("The base duration for the animation of score from source to self")]
        private float _baseFromToAnimationDuration;

        private ObjectPool<ScoreAnimationObject> _scoreObjectPool;

        public float ScoreAmountToEmitParticle
        {
            get
            {
                return _scoreAmountToEmitParticle;
            }
        }

        public int MaxParticlesToEmit
        {
            get
            {
                return _maxParticlesToEmit;
            }
        }

        public float ParticleEmittionDelay
        {
            get
            {
                return _particleEmittionDelay;
            }
        }

        protected override BaseScreenController InitializeController()
        {
            // The pool must exist before InstantiateScoreAnimation is first called.
            _scoreObjectPool = ObjectPool<ScoreAnimationObject>.GetOrCreatePool(_scoreAnimationObjectPrefab);
            return new ScoreAnimationsController(this);
        }

        public void InstantiateScoreAnimation(string scoreText, Vector3 fromWorldPosition, ScoreGainType scoreGainType)
        {
            ScoreAnimationObject instance = _scoreObjectPool.Get();
            // The start point is converted to screen space to match the player screen point the
            // object flies toward. The pitch rises with combo progress: a progress of 0.5 plays at
            // pitch 1.
            instance.Animate(scoreText, CameraManager.instance.GameCamera.WorldToScreenPoint(fromWorldPosition), _baseFromToAnimationDuration, scoreGainType, transform, 0.5f + ScoreIndication.ScoreIndicationController.ScoreIndicationTypeManager.ComboProgress);
        }
    }
}
