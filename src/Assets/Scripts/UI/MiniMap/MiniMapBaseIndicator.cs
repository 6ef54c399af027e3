/*
 * Abstract base for minimap markers that place a UI image at the map position of a world point and
 * fade it in and out. Subclasses store the minimap size and the world rectangle of the active
 * segment, convert a world X/Z position into anchored map coordinates, and call Show, which must
 * reactivate the object because Awake deactivates it. The fades, the pulse and the subclasses'
 * flicker all run as coroutines on this component. OnDestroyed raises the Destroyed event once and
 * then drops every listener, so owners learn when an indicator removes itself.
 */
using System;
using System.Collections;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.MiniMap {
    public abstract class MiniMapBaseIndicator : MonoBehaviour, IResource<MiniMapUnitType> {
        [SerializeField]
        [Tooltip("The image component of this base indicator")]
        private Image _image;

        [SerializeField]
        [Tooltip("The type of this base indicator")]
        private MiniMapUnitType _type;

        [Range(0, 1)]
        [SerializeField]
        [Tooltip("The duration of the fade-in/out animation")]
        private float _fadeAnimationDuration = 0.5f;

        protected RectTransform RectTransform;
        protected Vector2 MiniMapSize;
        /// <summary>
        /// World-space area that maps onto the whole minimap; its x range is matched against world
        /// X and its y range against world Z.
        /// </summary>
        protected Rect ActiveSegmentRect;
        protected Transform FollowTarget;

        public MiniMapUnitType Type => _type;

        protected Image Image => _image;

        public abstract void Show(Action callback = null);
        public abstract void Hide(Action callback = null, float targetAlpha = 0.0f);

        public event Action<MiniMapBaseIndicator> Destroyed;

        /// <summary>
        /// Starting inactive keeps the marker hidden until a subclass's Setup calls Show.
        /// </summary>
        protected virtual void Awake() {
            this.RectTransform = this.GetComponent<RectTransform>();

            this.gameObject.SetActive(false);
        }

        protected virtual void OnDestroy() {
            this.ClearEventListeners();
        }

        /// <summary>
        /// Clearing the event after raising it means each listener is told at most once and is not
        /// kept referenced by a dead indicator.
        /// </summary>
        protected virtual void OnDestroyed() {
            this.Destroyed.SafeInvoke(this);
            this.Destroyed = null;
        }

        protected abstract void ClearEventListeners();
        protected abstract void Cleanup();

        protected virtual void PositionIndicator(Vector2 position) {
            this.RectTransform.anchoredPosition = position;
        }

        /// <summary>
        /// InverseLerp clamps to 0..1, so points outside the segment stick to the map edge, and it
        /// returns 0 when min equals max. Example: xMin 0, xMax 100, world x 25 gives 0.25, and
        /// with a map width of 200 that is 50.
        /// </summary>
        protected virtual Vector2 ConvertWorldPositionToMiniMapPosition(Vector3 worldPosition) {
            var normalizedX = Mathf.InverseLerp(this.ActiveSegmentRect.xMin, this.ActiveSegmentRect.xMax, worldPosition.x);
            var normalizedY = Mathf.InverseLerp(this.ActiveSegmentRect.yMin, this.ActiveSegmentRect.yMax, worldPosition.z);

            var mapPositionX = normalizedX * this.MiniMapSize.x;
            var mapPositionY = normalizedY * this.MiniMapSize.y;

            return new Vector2(mapPositionX, mapPositionY);
        }

        /// <summary>
        /// The fade always starts from alpha 0, whatever the current alpha, so a half-faded marker
        /// jumps to transparent first.
        /// </summary>
        protected IEnumerator FadeIn(Action callback = null) {
            yield return FastTween.FadeUiImage(
                this._image,
                0.0f,
                1.0f,
                this._fadeAnimationDuration,
                TweenEases.EaseType.linear,
                callback
            );
        }

        /// <summary>
        /// The fade starts from full alpha; a non-zero targetAlpha leaves the marker dimmed instead
        /// of invisible.
        /// </summary>
        protected IEnumerator FadeOut(Action callback = null, float targetAlpha = 0.0f) {
            yield return FastTween.FadeUiImage(
                this._image,
                1.0f,
                targetAlpha,
                this._fadeAnimationDuration,
                TweenEases.EaseType.linear,
                callback
            );
        }

        /// <summary>
        /// Only stores the data; the marker does not move until something calls PositionIndicator
        /// with a newly converted position.
        /// </summary>
        public virtual void UpdateActiveSegmentMapData(Vector2 miniMapSize, Rect activeSegmentRect) {
            this.ActiveSegmentRect = activeSegmentRect;
            this.MiniMapSize = miniMapSize;
        }

        public virtual void OverrideFollowTarget(Transform followTarget) {
            this.FollowTarget = followTarget;
        }

        /// <summary>
        /// Runs as a coroutine on this component, so a subclass's Show or Hide that calls
        /// StopAllCoroutines also cuts a running pulse short.
        /// </summary>
        public void Pulse(int pulseIterations = 5) {
            this.StartCoroutine(this.PulseTween(pulseIterations));
        }

        /// <summary>
        /// Each iteration scales up to maxSize over half of tweenDuration and back over the other
        /// half. The defaults give 0.36 s each way, so 5 iterations take 3.6 s. A count of zero or
        /// less does nothing.
        /// </summary>
        private IEnumerator PulseTween(int pulseIterations, float tweenDuration = 0.72f, float maxSize = 1.5f) {
            while (pulseIterations > 0) {
                yield return FastTween.Tween(
                    1.0f,
                    maxSize,
                    tweenDuration / 2.0f,
                    scale => this.RectTransform.localScale = Vector3Util.One * scale
                );

                yield return FastTween.Tween(
                    maxSize,
                    1.0f,
                    tweenDuration / 2.0f,
                    scale => this.RectTransform.localScale = Vector3Util.One * scale
                );

                pulseIterations--;
            }
        }
    }
}
