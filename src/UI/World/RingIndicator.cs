using Assets.Scripts.FX;
using System.Collections;
using UnityEngine;

namespace UI.World
{
    /// <summary>
	/// The ring indicator is a simply visual queue shown at a unit's feet depending on the unit's state
	/// The class handles most of the logic listed below:
	/// * Assigning Color and / or texture
	/// * Random color flashing
	/// </summary>
    [RequireComponent(typeof(MaterialController))]
    public class RingIndicator : MonoBehaviour
    {
        [Tooltip("The amount of time a single flashing animation cycle should take")]
        [SerializeField, Range(0.1f, 2f)]
        private float _flashingAnimationDuration = 0.36f;

        [SerializeField] private AnimationCurve _flashingAnimationCurve;

        [Tooltip("The color we should lerp the indicator to while playing the flashing animation")]
        [SerializeField]
        private Color _flashingColor;

        [Tooltip("The ring's sprite renderer component")]
        [SerializeField]
        private SpriteRenderer _spriteRenderer;

        protected SpriteRenderer SpriteRenderer { get { return _spriteRenderer; } }

        private float _animationTime;
        private Color _originalColor;
        private IEnumerator _flashCoroutine;

        protected virtual void Awake()
        {
            if (SpriteRenderer != null)
            {
                _originalColor = SpriteRenderer.color;
            }
        }

        protected virtual void OnEnable()
        {
            if (_flashCoroutine != null)
            {
                _flashCoroutine = InternalFlash();
                StartCoroutine(_flashCoroutine);
            }
        }

        /// <summary>
        /// Flash the animation according to all the settings specified by the inspector
        /// </summary>
        public void Flash()
        {
            var shouldActivate = gameObject.activeInHierarchy &&
                                 _spriteRenderer != null &&
                                 _flashCoroutine == null;
            if (!shouldActivate)
            {
                return;
            }

            _flashCoroutine = InternalFlash();
            StartCoroutine(_flashCoroutine);
        }

        public void Stop()
        {
            if (_spriteRenderer == null)
            {
                return;
            }

            _animationTime = 0;
            _spriteRenderer.color = _originalColor;

            if (_flashCoroutine == null)
            {
                return;
            }

            StopAllCoroutines();
            _flashCoroutine = null;
        }

        /// <summary>
        /// Internal flash animation logic
        /// </summary>
        /// <returns>A new yield statement indicating the next stage of the coroutine animation</returns>
        private IEnumerator InternalFlash()
        {
            while (true)
            {
                while (_animationTime < _flashingAnimationDuration)
                {
                    _animationTime += Time.deltaTime;
                    LerpColor();

                    yield return null;
                }

                _animationTime = 0f;
            }
        }

        /// <summary>
        /// Updates the indicator's color according to the animation timing
        /// </summary>
        private void LerpColor()
        {
            if (_spriteRenderer == null)
            {
                return;
            }

            var val = _flashingAnimationCurve.Evaluate(_animationTime / _flashingAnimationDuration);
            _spriteRenderer.color = Color.Lerp(_originalColor, _flashingColor, val);
        }
    }
}
