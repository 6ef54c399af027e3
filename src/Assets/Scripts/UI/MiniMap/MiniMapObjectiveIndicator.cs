/*
 * Marks an arbitrary transform by plain activation, without fading. Setup places it once from the
 * target's position. Show and Hide only toggle the object and ignore their callback and alpha. It
 * subscribes to nothing, so its cleanup hooks have nothing to do.
 */
using UnityEngine;

namespace Assets.Scripts.UI.MiniMap {
    public class MiniMapObjectiveIndicator : MiniMapBaseIndicator {
        /// <summary>
        /// The position is computed only here, so a moving target leaves the marker where it was
        /// first placed.
        /// </summary>
        public void Setup(Transform followTargetTransform, Vector2 miniMapSize, Rect activeSegmentRect) {
            this.FollowTarget = followTargetTransform;
            this.MiniMapSize = miniMapSize;
            this.ActiveSegmentRect = activeSegmentRect;

            this.PositionIndicator(this.ConvertWorldPositionToMiniMapPosition(this.FollowTarget.position));

            this.Show();
        }

        public override void Show(System.Action callback = null) {
            this.gameObject.SetActive(true);
        }

        public override void Hide(System.Action callback = null, float targetAlpha = 0f) {
            this.gameObject.SetActive(false);
        }

        protected override void ClearEventListeners() {
        }

        protected override void Cleanup() {
        }

        protected override void OnDestroy() {
            base.OnDestroy();
        }
    }
}
