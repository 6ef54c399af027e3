/*
 * Marks a DefensePoint and reacts to its health. Setup records each child image's starting colour,
 * subscribes to the point's destroyed, died and damaged events, places the marker once and fades
 * it in. Damage plays a flicker sequence, and only one runs at a time. Death fades the marker out
 * and hands Cleanup to the fade. Destruction cleans up at once. Cleanup unsubscribes, raises
 * Destroyed and destroys this object.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.UI.MiniMap {
    public class MiniMapDefensePointIndicator : MiniMapBaseIndicator {
        [Range(0, 1)]
        [SerializeField]
        [Tooltip("Defense point flicker animation duration")]
        private float _flickerAnimationDuration = 0.36f;

        [Tooltip("The target color we should animate the defense point to when its being damaged")]
        [SerializeField]
        private Color _damagedColor;

        private DefensePoint _defensePoint;
        /// <summary>
        /// Holds a value while a flicker runs; OnDefensePointDamaged uses it as a guard.
        /// </summary>
        private Coroutine _flickerCoroutine;
        /// <summary>
        /// Parallel to _images by index, so Flicker can restore each image's own colour.
        /// </summary>
        private Color[] _defaultColors;
        private UnityEngine.UI.Image[] _images;

        public void Setup(DefensePoint defensePoint, Vector2 miniMapSize, Rect activeSegmentRect) {
            this._defensePoint = defensePoint;
            this.FollowTarget = defensePoint.transform;
            this.MiniMapSize = miniMapSize;
            this.ActiveSegmentRect = activeSegmentRect;

            // GetComponentsInChildren also returns an Image on this object itself, so the base
            // image is tinted along with its children.
            this._images = this.GetComponentsInChildren<UnityEngine.UI.Image>();
            this._defaultColors = new Color[this._images.Length];
            for (int index = 0; index < this._images.Length; index++) {
                this._defaultColors[index] = this._images[index].color;
            }

            this._defensePoint.Destroyed += this.OnDefensePointDestroyed;
            this._defensePoint.Damageable.Died += this.OnDefensePointDied;
            this._defensePoint.Damageable.Damaged += this.OnDefensePointDamaged;

            this.PositionIndicator(this.ConvertWorldPositionToMiniMapPosition(this.FollowTarget.position));

            this.Show();
        }

        private void OnDefensePointDestroyed() {
            this.Cleanup();
        }

        private void OnDefensePointDied(Damageable damageable) {
            this.Hide(this.Cleanup, 0.0f);
        }

        /// <summary>
        /// Damage that arrives during a flicker is dropped, not queued.
        /// </summary>
        private void OnDefensePointDamaged(Damageable damageable) {
            if (this._flickerCoroutine != null) {
                return;
            }

            this._flickerCoroutine = this.StartCoroutine(this.Flicker());
        }

        /// <summary>
        /// The images are tinted one after another, each over half the duration, and then restored
        /// in the same order. With 3 images and 0.36 s that is six 0.18 s steps, 1.08 s in all. The
        /// lambda captures imageIndex by reference, and each tween is awaited before the increment,
        /// so each step writes to the intended image.
        /// </summary>
        private IEnumerator Flicker() {
            var imageIndex = 0;

            while (imageIndex < this._images.Length) {
                yield return Utils.FastTween.Tween(
                    this._defaultColors[imageIndex],
                    this._damagedColor,
                    this._flickerAnimationDuration / 2.0f,
                    color => this._images[imageIndex].color = color
                );

                imageIndex++;
            }

            imageIndex = 0;
            while (imageIndex < this._images.Length) {
                yield return Utils.FastTween.Tween(
                    this._damagedColor,
                    this._defaultColors[imageIndex],
                    this._flickerAnimationDuration / 2.0f,
                    color => this._images[imageIndex].color = color
                );

                imageIndex++;
            }

            this._flickerCoroutine = null;
        }

        /// <summary>
        /// Stopping all coroutines also ends any flicker, so the handle is reset here; otherwise
        /// later damage would never flicker again.
        /// </summary>
        public override void Show(System.Action callback = null) {
            this.gameObject.SetActive(true);

            this.StopAllCoroutines();
            this._flickerCoroutine = null;
            this.StartCoroutine(this.FadeIn());
        }

        public override void Hide(System.Action callback = null, float targetAlpha = 0f) {
            // Unity's overloaded boolean check catches a component or object that is already
            // destroyed, for example when Died fires after the marker has gone.
            if (!this || !this.gameObject || !this.transform) {
                return;
            }
            
            this.StopAllCoroutines();
            this._flickerCoroutine = null;
            this.StartCoroutine(this.FadeOut(callback, targetAlpha));
        }

        protected override void ClearEventListeners() {
            if (this._defensePoint == null || this._defensePoint.Damageable == null) {
                return;
            }
            
            this._defensePoint.Destroyed -= this.OnDefensePointDestroyed;
            this._defensePoint.Damageable.Died -= this.OnDefensePointDied;
            this._defensePoint.Damageable.Damaged -= this.OnDefensePointDamaged;
        }

        /// <summary>
        /// Unsubscribing first stops further events reaching a dying marker. The later OnDestroy
        /// call to ClearEventListeners then finds _defensePoint null and returns early.
        /// </summary>
        protected override void Cleanup() {
            this.ClearEventListeners();

            this._defensePoint = null;
            this.OnDestroyed();
            
            Destroy(this.gameObject);
        }
    }
}
