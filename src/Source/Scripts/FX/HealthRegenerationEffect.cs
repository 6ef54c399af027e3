/*
 * Plays a particle burst at a unit's health bar whenever the unit is healed. OnUnitSet subscribes
 * to the unit's Healed and Destroyed events and stores the health bar transform, which Update
 * follows each frame. BeforeUnitClear undoes both. A heal during a running burst is ignored.
 * Otherwise the particle system is created from the prefab on first use, plays for its main
 * duration and then stops. Destruction of the unit stops it at once.
 */
using System.Collections;
using UI.HealthBar;
using UnityEngine;

namespace Assets.Scripts.FX
{
    /// <summary>
    ///     Controls the Health Regeneration Effect, visualizing the health regeneration of a unit.
    /// </summary>
    public class HealthRegenerationEffect : BaseUnitUiEffect
    {
        [SerializeField]
        [Tooltip("Effect's prefab for dynamic instantiation")]
        private GameObject _effectPrefab;

        private RectTransform _selfRectTransform;
        private Transform _targetHealthBarTransform;

        private ParticleSystem _effectParticleSystem;
        /// <summary>
        /// Set for the whole life of PlayEffectAndStop, so overlapping heals do not start a second
        /// coroutine.
        /// </summary>
        private bool _effectIsPlaying;

        #region Unity Lifecycle

        private void Awake()
        {
            _selfRectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            if (_targetHealthBarTransform != null)
            {
                FollowTargetHealthBar();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Lazily instantiates the EffectParticleSystem, if it is not there.
        /// </summary>
        private ParticleSystem GetEffectParticleSystem()
        {
            if (_effectParticleSystem != null)
            {
                return _effectParticleSystem;
            }

            if (_effectPrefab != null)
            {
                // Parented under this RectTransform with worldPositionStays false, so the prefab's
                // local layout is kept relative to the effect.
                GameObject effectGameObject = Instantiate(_effectPrefab, _selfRectTransform, false);
                // A prefab without a ParticleSystem yields null here, and PlayEffect then logs an
                // error.
                _effectParticleSystem = effectGameObject == null
                    ? null
                    : effectGameObject.GetComponent<ParticleSystem>();
                return _effectParticleSystem;
            }

            return null;
        }

        private void FollowTargetHealthBar()
        {
            Vector3 healthBarWorldPosition = _targetHealthBarTransform.position;
            // The bar's world X and Y are written directly as the anchored position; Z is dropped.
            _selfRectTransform.anchoredPosition = new Vector2(healthBarWorldPosition.x, healthBarWorldPosition.y);
        }

        #endregion

        #region Event Handling Methods

        protected override void OnUnitSet()
        {
            // Removing before adding keeps repeated OnUnitSet calls from stacking duplicate
            // handlers.
            TargetUnit.Damageable.Healed -= OnUnitHealed;
            TargetUnit.Damageable.Healed += OnUnitHealed;
            TargetUnit.Destroyed -= OnUnitDestroyed;
            TargetUnit.Destroyed += OnUnitDestroyed;
            PositionEffect(TargetUnit.UiController.UnitCanvas.HealthBar);
        }

        protected override void BeforeUnitClear()
        {
            // Clearing the transform stops Update from following the old unit's bar.
            _targetHealthBarTransform = null;
            TargetUnit.Destroyed -= OnUnitDestroyed;
            TargetUnit.Damageable.Healed -= OnUnitHealed;
        }

        /// <summary>
        /// The time argument is not used; the unit's destruction only stops the particles.
        /// </summary>
        private void OnUnitDestroyed(float timePlayed)
        {
            StopEffect();
        }

        private void OnUnitHealed()
        {
            if (_effectIsPlaying)
            {
                return;
            }

            PlayEffect();
        }

        private void StopEffect()
        {
            if (_effectParticleSystem == null)
            {
                return;
            }

            // Stops child systems too. A running PlayEffectAndStop is left alone, so
            // _effectIsPlaying stays true until its wait ends.
            _effectParticleSystem.Stop(true);
        }

        private void PlayEffect()
        {
            ParticleSystem particles = GetEffectParticleSystem();
            if (particles == null)
            {
                Debug.LogError("Can't play health regeneration effect.");
                return;
            }

            // A main duration of 1.5 s means the burst is stopped 1.5 s after it starts.
            float stopAfter = particles.main.duration;
            StartCoroutine(PlayEffectAndStop(particles, stopAfter));
        }

        private IEnumerator PlayEffectAndStop(ParticleSystem particles, float stopAfter)
        {
            _effectIsPlaying = true;
            particles.Play(true);

            yield return new WaitForSeconds(stopAfter);

            particles.Stop(true);
            _effectIsPlaying = false;
        }

        private void PositionEffect(BaseHealthBar healthBar)
        {
            _targetHealthBarTransform = healthBar.gameObject.GetComponent<Transform>();
        }

        #endregion
    }
}
