using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.ScoreAnimations
{
#pragma warning disable 649
    /// <summary>
    /// Pooled icon and text that fly from a screen point to the local player's unit on screen, then
    /// return to the pool.
    /// </summary>
    public class ScoreAnimationObject : PoolableMonoBehaviour<ScoreAnimationObject>, IPoolableObject<ScoreAnimationObject>
    {
        /// <summary>
        /// Maps which sprite to display per score gain type
        /// </summary>
        [SerializeField]
        [Tooltip("Maps which sprite to display per score gain type")]
        private List<ScoreGainIconData> _scoreGainTypeSpritesDictionary = new List<ScoreGainIconData>();

        /// <summary>
        /// The maximum delay for each score animation (this is used to handle simultaneous score animations
        /// </summary>
        [SerializeField]
        [Tooltip("The maximum delay for each score animation (this is used to handle simultaneous score animations")]
        private float _maxDelay = 0.4f;

        /// <summary>
        /// The start color for a score object
        /// </summary>
        [SerializeField]
        [Tooltip("The start color for a score object")]
        private Color _startColor = Color.white;

        /// <summary>
        /// The text displaying the score
        /// </summary>
        [SerializeField]
        [Tooltip("The text displaying the score")]
        private Text _scoreText;

        /// <summary>
        /// The variance of the random multiplier to apply to the position curve
        /// </summary>
        [SerializeField]
        [Tooltip("The variance of the random multiplier to apply to the position curve")]
        private float _positionVariance;

        /// <summary>
        /// The variance of the random multiplier to apply to the scale curve
        /// </summary>
        [SerializeField]
        [Tooltip("The variance of the random multiplier to apply to the scale curve")]
        private float _scaleVariance;

        /// <summary>
        /// The variance of the random multiplier to apply to the animation duration
        /// </summary>
        [SerializeField]
        [Tooltip("The variance of the random multiplier to apply to the animation duration")]
        private float _durationVariance;

        /// <summary>
        /// The desired arching magnitude of the position animation
        /// </summary>
        [SerializeField]
        [Tooltip("The desired arching magnitude of the position animation")]
        private float _archMagnitude;

        /// <summary>
        /// The base curve controlling the scale animation - keyframes should be startscale > midscale > startscale
        /// </summary>
        [SerializeField]
        [Tooltip("The base curve controlling the scale animation - keyframes should be startscale > midscale > startscale")]
        private AnimationCurve _baseScaleAnimationCurve;

        /// <summary>
        /// The base curve controlling the position animation
        /// </summary>
        [SerializeField]
        [Tooltip("The base curve controlling the position animation")]
        private AnimationCurve _basePositionAnimationCurve;

        /// <summary>
        /// The curve controlling the transparency animation
        /// </summary>
        [SerializeField]
        [Tooltip("The curve controlling the transparency animation")]
        private AnimationCurve _transparencyAnimationCurve;

        /// <summary>
        /// The curve controlling the A to B color animation
        /// </summary>
        [SerializeField]
        [Tooltip("The curve controlling the A to B color animation")]
        private AnimationCurve _colorAnimationCurve;

        /// <summary>
        /// The base curve controlling the arching animation - keyframes should be 0 > 1 > 0
        /// </summary>
        [SerializeField]
        [Tooltip("The base curve controlling the arching animation - keyframes should be 0 > 1 > 0")]
        private AnimationCurve _archAnimationCurve;

        /// <summary>
        /// The image used to display the score gain type icon
        /// </summary>
        [SerializeField]
        [Tooltip("The image used to display the score gain type icon")]
        private Image _scoreGainTypeIcon;

        [SerializeField]
        private AudioClip _scoreIndication;

        /// <summary>
        /// The volume of the score indication sound
        /// </summary>
        [Range(0,1)]
        [SerializeField]
        private float _scoreIndicationVolume = 0.4f;

        /// <summary>
        /// The local player's unit model, read when Animate is called. The score keeps flying to it
        /// while it moves.
        /// </summary>
        private Transform _targetTransform;

        /// <summary>
        /// Last known target position. If the target is destroyed mid-flight, Unity's null check
        /// fails and the flight finishes here instead.
        /// </summary>
        private Vector3 _lastTargetPosition;

        private Color _endColor = Color.black;

        /// <summary>
        /// Does nothing, not even the sound, when the local player has no unit.
        /// </summary>
        public void Animate(string scoreText, Vector2 from, float baseDuration, ScoreGainType scoreGainType, Transform parentTransform, float pitch)
        {
            if (PlayerControllerClient.Me.Unit == null)
            {
                return;
            }

            if (_scoreIndication != null)
            {
                MonoSingleton<SoundManager>.instance.Play2DClip(_scoreIndication, _scoreIndicationVolume, pitch);
            }

            transform.SetParent(parentTransform);
            _targetTransform = PlayerControllerClient.Me.Unit.VisualController.BaseUnitModel.transform;
            _scoreText.text = scoreText;

            // Every ScoreGainType passed in needs an entry in the list. List.Find returns null
            // otherwise, and the next line would then throw.
            ScoreGainIconData scoreGainIconData = _scoreGainTypeSpritesDictionary.Find(keyValuePair => keyValuePair.ScoreGainType == scoreGainType);
            _scoreGainTypeIcon.sprite = scoreGainIconData.Sprite;
            // The color animation fades from _startColor to the color set for this gain type.
            _endColor = scoreGainIconData.Color;
            
            StartCoroutine(AnimateScore(from, baseDuration));
        }

        /// <summary>
        /// Waits a random delay so simultaneous scores spread out, then advances one step per frame
        /// until the randomized duration has passed.
        /// </summary>
        private IEnumerator AnimateScore(Vector2 from, float baseDuration)
        {
            float time = 0;

            // randomly delay each score object
            float randomDelay = Random.Range(0f, _maxDelay);
            float randomPositionMultipier = GetRandomMultipier(_positionVariance);
            float randomScaleMultipier = GetRandomMultipier(_scaleVariance);
            // For example, variance 0.2 and base duration 1s give a duration between 0.8s and
            // 1.2s. A zero duration divides by zero in the step below.
            float randomDuration = GetRandomMultipier(_durationVariance) * baseDuration;

            yield return new WaitForSecondsRealTime(randomDelay);

            // The do-while runs at least one step. Time is advanced after the yield, so the first
            // frame is drawn at relative time 0.
            do
            {
                AnimationStep(from, GetPlayerScreenPoint(), time / randomDuration, randomPositionMultipier, randomScaleMultipier);
                yield return new WaitForEndOfFrame();
                // The last loop step usually lands short of 1, so a final step at exactly 1
                // follows.
                time += Time.deltaTime;
            } while (time < randomDuration);

            // Final animation step
            AnimationStep(from, GetPlayerScreenPoint(), 1, randomPositionMultipier, randomScaleMultipier);
            // Let the final pose render for a frame before the object goes back to the pool.
            yield return new WaitForEndOfFrame();

            Recycle();
        }

        /// <summary>
        /// Called every step, so the animation homes in on where the unit currently is.
        /// </summary>
        private Vector2 GetPlayerScreenPoint()
        {
            if (_targetTransform != null)
            {
                _lastTargetPosition = _targetTransform.position;
            }

            return CameraManager.instance.GameCamera.WorldToScreenPoint(_lastTargetPosition);
        }

        /// <summary>
        /// For example, variance 0.25 gives a multiplier in [0.75, 1.25]. Variance 0 always gives
        /// 1.
        /// </summary>
        private float GetRandomMultipier(float variance)
        {
            return Random.Range(1 - variance, 1 + variance);
        }

        private void AnimationStep(Vector2 from, Vector2 to, float relativeTime, float positionMultiplier, float scaleMultiplier)
        {
            // Raising the curve value to a power reshapes the easing: 0.5 with multiplier 2 gives
            // 0.25, so the score lags. The arch offset is added straight up and is zero at both
            // ends when the arch curve is 0 > 1 > 0.
            transform.position = Vector2.Lerp(from, to, Mathf.Pow(_basePositionAnimationCurve.Evaluate(relativeTime), positionMultiplier)) + Vector2.up * _archMagnitude * _archAnimationCurve.Evaluate(relativeTime);
            transform.localScale = Vector3Util.One * _baseScaleAnimationCurve.Evaluate(relativeTime) * scaleMultiplier;
            Color c = Color.Lerp(_startColor, _endColor, _colorAnimationCurve.Evaluate(relativeTime));
            // Alpha comes only from the transparency curve, replacing the alpha of both lerped
            // colors.
            c.a = _transparencyAnimationCurve.Evaluate(relativeTime);
            _scoreText.color = c;
            _scoreGainTypeIcon.color = c;
        }

        /// <summary>
        /// Nothing is cleared here because Animate and the first step overwrite text, icon, colors,
        /// target and transform.
        /// </summary>
        protected override void ResetObject()
        {
        }
    }

    /// <summary>
    /// A list of these stands in for a dictionary, since Unity does not serialize dictionaries.
    /// </summary>
    [System.Serializable]
    public class ScoreGainIconData
    {
        public ScoreGainType ScoreGainType;

        public Color Color;
        public Sprite Sprite;
    }
}
