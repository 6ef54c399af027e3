/*
 * A pooled visual effect. Awake collects particle systems, the animator and camera-shake data. If
 * no maximum duration is set, Awake derives one from the particle systems. It also lifts pavement
 * transforms to the building layer height and subscribes to theme changes so that materials are
 * swapped when the theme changes. Play applies a one-time delay by calling itself again later. It
 * then emits, plays, triggers, schedules recycling, shakes the camera and plays sound. ResetObject
 * stops the particles, clears the animator trigger, re-parents to the pool container, re-arms the
 * delay and deactivates the object. LateUpdate keeps the effect on a followed transform.
 */
using System;
using Assets.Scripts.Data;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Themes;
using UnityEngine;

using Assets.Scripts.Utils.ObjectPool;
using MideRel.Extensions;

namespace Assets.Scripts.FX
{
    public class BaseEffect : PoolableMonoBehaviour<BaseEffect>, IPoolableObject<BaseEffect>
    {
        #region Inspector Variables

        [Tooltip("Is the effect an area effect, which should have size adjustment for local/remote units")]
        [SerializeField]
        private bool _isAreaEffect;

        [Tooltip("If this effect has an animator, should we try to activate a 'Play' trigger when the effect is played")]
        [SerializeField]
        private bool _shouldAutoTriggerAnimator = true;

        [Tooltip("Should this effect be recycled after delay + max duration has passed")]
        [SerializeField]
        private bool _autoRecycle = true;

        [Range(0f, 60f)]
        [Tooltip("The duration after which the effect is recycled (if Auto Recycle is checked). This is added to delay")]
        [SerializeField]
        private float _maxDuration;
        [Range(0f, 30f)]
        [Tooltip("How long to delay the showing and playing of this effect")]
        [SerializeField]
        private float _delay;

        [SerializeField]
        [Tooltip("Particle systems that should have their particle lifetime adjusted dynamically")]
        private ParticleSystem[] _dynamicLifetimeParticleSystems;

        [Tooltip("Should we find and activate all the particle systems nested under the effect or just play the first one")]
        [SerializeField]
        private bool _shouldFindAllParticleSystems;

        [SerializeField]
        [Tooltip("Transforms that should have their y position set to pavement layer height")]
        private Transform[] _pavementTransforms;

        [Tooltip("Clip to play on effect play")]
        [SerializeField]
        private AudioClip _effectClip;

        [Tooltip("Audio multiplier that decides the volume")]
        [SerializeField] [Range(0.1f, 5f)]
        private float _effectClipAudioMultiplier;

        [Tooltip("The visual renderers whose material should change according to the active theme")]
        [SerializeField]
        private MeshRenderer[] _themeDependentVisualRenderers;

        [SerializeField]
        [Tooltip("The particle systems whose material should change according to the active theme")]
        private ParticleSystem[] _themeDependentParticleSystems;
        #endregion

        /// <summary>
        /// Lifetime given to the single particle that Play emits from each dynamic-lifetime system.
        /// </summary>
        [HideInInspector]
        public float ParticleLifetime;
        /// <summary>
        /// Armed from _delay in ResetObject and cleared by the first Play, so the delay applies
        /// once per pool cycle.
        /// </summary>
        private float _currentDelay;

        private ParticleSystem[] _nestedParticleSystems;

        protected Animator _animator;

        protected Transform _followTransform;
        protected bool _shouldFollowTransform;

        private CameraShakeData _cameraShakeData;

        #region IPoolable implementation

        public bool IsAreaEffect { get { return _isAreaEffect; } }

        protected virtual void OnDestroy() {
            // The theme event is static, so the handler is removed to stop theme changes from
            // reaching a destroyed effect.
            Themes.ThemeManager.ActiveThemeChanged -= OnActiveThemeChanged;
        }

        protected virtual void Awake()
        {
            if (_shouldFindAllParticleSystems)
            {
                _nestedParticleSystems = GetComponentsInChildren<ParticleSystem>();
            }
            else
            {
                ParticleSystem nestedPS = GetComponentInChildren<ParticleSystem>();

                if (nestedPS != null)
                {
                    _nestedParticleSystems = new[] { nestedPS };
                }
            }

            _animator = GetComponentInChildren<Animator>();
            _cameraShakeData = GetComponent<CameraShakeData>();

            // With no set duration, takes the largest start lifetime or duration across the
            // systems. For example, systems with (lifetime 2, duration 1) and (0.5, 3) give 3.
            // When only the first system is played, all children are still scanned here.
            if (_maxDuration.Equals(0f))
            {
                var particleSystems = _shouldFindAllParticleSystems ? _nestedParticleSystems : GetComponentsInChildren<ParticleSystem>();

                foreach (var particleSystem in particleSystems)
                {
                    if (_maxDuration >= particleSystem.main.startLifetime.constantMax &&
                        _maxDuration >= particleSystem.main.duration)
                    {
                        continue;
                    }
                    _maxDuration = Mathf.Max(particleSystem.main.startLifetime.constantMax, particleSystem.main.duration);
                }
            }

            float yPosition = LayerPositionUtil.GetYPosition(LayerType.Buildings);

            foreach (Transform pavement in _pavementTransforms)
            {
                pavement.SetPositionY(yPosition);
            }

            Themes.ThemeManager.ActiveThemeChanged += OnActiveThemeChanged;
            SetupThemeMaterials();
            // Ending Awake with ResetObject leaves a freshly created effect inactive until Play.
            ResetObject();
        }

        private void OnActiveThemeChanged(global::Types.ThemeType themeType) {
            SetupThemeMaterials();
        }

        public virtual void Play()
        {
            // Play can arrive through a delayed Invoke after the object is destroyed, and the
            // Unity null check stops it there.
            if (!this || !gameObject) return;
            // With a delay of 1.5, the first call schedules Play in 1.5 s and zeroes the delay, so
            // that second call goes on to play.
            if (_currentDelay > 0) {
                Invoke("Play", _currentDelay);
                _currentDelay = 0f;
                return;
            }
            gameObject.SetActive(true);
            for (var i = 0; i < _dynamicLifetimeParticleSystems.Length; i++)
            {
                var ps = _dynamicLifetimeParticleSystems[i];
                var emitParams = new ParticleSystem.EmitParams();
                emitParams.startLifetime = ParticleLifetime;

                ps.Emit(emitParams, 1);
            }

            if (_nestedParticleSystems != null && _nestedParticleSystems.Length > 0)
            {
                foreach (var nestedPs in _nestedParticleSystems)
                {
                    // When only the first system was found, it plays together with its children.
                    // When every system was collected, each one plays alone so that no child is
                    // started twice. Stop in ResetObject follows the same rule.
                    if (nestedPs != null)
                        nestedPs.Play(!_shouldFindAllParticleSystems);
                }
            }

            if (_animator != null && _shouldAutoTriggerAnimator)
            {
                _animator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Play]);
            }

            if (_autoRecycle)
            {
                // The timer starts when the effect actually plays. With a delay of 1 and a maximum
                // of 2, recycling happens 3 s after showing, or 4 s after the first Play call.
                Invoke("RecycleEffect", _delay + _maxDuration);
            }

            if (_cameraShakeData != null)
            {
                _cameraShakeData.Shake();
            }

            if (_effectClip != null && SoundManager.instance != null)
            {
                // A multiplier of 0 (the unset serialized value) falls back to the SoundManager's
                // FireSoundMultiplier.
                float multiplier = _effectClipAudioMultiplier == 0 ? SoundManager.instance.FireSoundMultiplier : _effectClipAudioMultiplier;
                SoundManager.instance.PlayClipAtPoint(_effectClip, transform.position, multiplier);
            }
        }
        private void LateUpdate()
        {
            // After a reset the flag is true but the component is disabled, so this method only
            // runs once SetFollowTransform enables it.
            if (!_shouldFollowTransform)
            {
                return;
            }
            
            if (_followTransform == null)
            {
                // A destroyed follow target disables the component instead of leaving it to keep
                // checking every frame.
                enabled = false;
                return;
            }
            transform.position = _followTransform.position;
        }

        public void SetFollowTransform(Transform followTransform) {
            _followTransform = followTransform;
            // Passing null clears the target but leaves the flag and the enabled state unchanged.
            // If the component is enabled, LateUpdate then disables it on its next run.
            if (followTransform != null) {
                _shouldFollowTransform = true;
                enabled = true;
            }
        }

        public virtual void RecycleEffect()
        {
            Recycle();
        }

        protected override void ResetObject()
        {
            enabled = false;
            _followTransform = null;
            _shouldFollowTransform = true;

            // Returns the effect under its pool's container object when one is known.
            if (_ownerPool != null && _ownerPool.Container != null)
            {
                transform.SetParent(_ownerPool.Container.transform);
            }
            _currentDelay = _delay;
            // Clears any pending Play trigger so a reused effect does not start with a stale
            // trigger. This only happens when the animator is initialized.
            if (_animator != null && _animator.isInitialized)
            {
                _animator.TryResetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Play]);
            }

            if (_nestedParticleSystems != null && _nestedParticleSystems.Length > 0)
            {
                foreach (var nestedPs in _nestedParticleSystems)
                {
                    if (nestedPs != null)
                        nestedPs.Stop(!_shouldFindAllParticleSystems);
                }
            }

            gameObject.SetActive(false);
        }

        private void SetupThemeMaterials() {
            for (int index = 0;
                index < _themeDependentVisualRenderers.Length;
                index++) {
                MeshRenderer visualRenderer = _themeDependentVisualRenderers[index];

                if (visualRenderer == null) {
                    continue;
                }

                // Every theme-dependent renderer receives the same Color material from the active
                // theme, and null entries are skipped.
                visualRenderer.material = Themes.ThemeManager.ThemeMaterials.Color;
            }

            for (int index = 0;
                index < _themeDependentParticleSystems.Length;
                index++) {

                ParticleSystem visualRenderer = _themeDependentParticleSystems[index];

                if (visualRenderer == null) {
                    continue;
                }

                // The material is set on the particle system's Renderer, and systems without one
                // are skipped.
                Renderer renderer = visualRenderer.GetComponent<Renderer>();

                if (renderer == null) {
                    continue;
                }

                renderer.material = Themes.ThemeManager.ThemeMaterials.Color;
            }
        }

        #endregion
    }
}
