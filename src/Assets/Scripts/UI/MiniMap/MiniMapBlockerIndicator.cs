using UnityEngine;

namespace Assets.Scripts.UI.MiniMap {
    /// <summary>
    /// Something units cannot cross (a rift) on the minimap (MiniMapUi): placed, sized and turned like its box collider.
    /// </summary>
    public class MiniMapBlockerIndicator : MiniMapBaseIndicator {
        public void Setup(BoxCollider boxCollider, Vector2 miniMapSize, Rect activeSegmentRect) {
            this.FollowTarget = boxCollider.transform;
            this.MiniMapSize = miniMapSize;
            this.ActiveSegmentRect = activeSegmentRect;

            this.PositionIndicator(this.ConvertWorldPositionToMiniMapPosition(boxCollider.bounds.center));

            this.Show();
        }

        public void SetSizeAndRotation(BoxCollider boxCollider) {
            var scale = boxCollider.transform.lossyScale;
            var worldWidth = boxCollider.size.x * Mathf.Abs(scale.x);
            var worldDepth = boxCollider.size.z * Mathf.Abs(scale.z);

            var width = this.ActiveSegmentRect.width <= 0f ? 0f : worldWidth / this.ActiveSegmentRect.width * this.MiniMapSize.x;
            var height = this.ActiveSegmentRect.height <= 0f ? 0f : worldDepth / this.ActiveSegmentRect.height * this.MiniMapSize.y;

            this.RectTransform.sizeDelta = new Vector2(width, height);
            this.RectTransform.localEulerAngles = new Vector3(0f, 0f, -boxCollider.transform.eulerAngles.y);
        }

        public override void Show(System.Action callback = null) {
            this.gameObject.SetActive(true);

            this.StopAllCoroutines();
            this.StartCoroutine(this.FadeIn(callback));
        }

        public override void Hide(System.Action callback = null, float targetAlpha = 0f) {
            if (!this || !this.gameObject || !this.transform) {
                return;
            }

            this.StopAllCoroutines();
            this.StartCoroutine(this.FadeOut(callback, targetAlpha));
        }

        protected override void ClearEventListeners() {
        }

        protected override void Cleanup() {
            this.OnDestroyed();

            Destroy(this.gameObject);
        }
    }
}
