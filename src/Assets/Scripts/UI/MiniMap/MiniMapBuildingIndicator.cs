using UnityEngine;

namespace Assets.Scripts.UI.MiniMap {
    /// <summary>
    /// A building on the minimap (MiniMapUi): placed at the building, optionally sized and turned like its footprint,
    /// and faded out when the building is destroyed.
    /// </summary>
    public class MiniMapBuildingIndicator : MiniMapBaseIndicator {
        private Building _building;

        public void Setup(Building building, Vector2 miniMapSize, Rect activeSegmentRect) {
            this._building = building;
            this.FollowTarget = building.transform;
            this.MiniMapSize = miniMapSize;
            this.ActiveSegmentRect = activeSegmentRect;

            if (this._building.Damageable != null) {
                this._building.Damageable.Died += this.OnBuildingDied;
            }

            this.PositionIndicator(this.ConvertWorldPositionToMiniMapPosition(this.FollowTarget.position));

            this.Show();
        }

        // Sizes the indicator to the building's footprint (its colliders' bounds) and turns it with the building.
        public void SetSizeAndRotation(Building building) {
            var colliders = building.GetComponentsInChildren<Collider>();
            if (colliders.Length == 0) {
                return;
            }

            var yaw = building.transform.eulerAngles.y;
            var rotation = building.transform.rotation;
            building.transform.rotation = Quaternion.Inverse(Quaternion.Euler(0f, yaw, 0f)) * rotation;
            Physics.SyncTransforms();

            var bounds = colliders[0].bounds;
            for (int index = 1; index < colliders.Length; index++) {
                bounds.Encapsulate(colliders[index].bounds);
            }

            building.transform.rotation = rotation;
            Physics.SyncTransforms();

            this.RectTransform.sizeDelta = this.ConvertWorldSizeToMiniMapSize(bounds.size.x, bounds.size.z);
            this.RectTransform.localEulerAngles = new Vector3(0f, 0f, -yaw);
        }

        private Vector2 ConvertWorldSizeToMiniMapSize(float worldWidth, float worldDepth) {
            var width = this.ActiveSegmentRect.width <= 0f ? 0f : worldWidth / this.ActiveSegmentRect.width * this.MiniMapSize.x;
            var height = this.ActiveSegmentRect.height <= 0f ? 0f : worldDepth / this.ActiveSegmentRect.height * this.MiniMapSize.y;
            return new Vector2(width, height);
        }

        private void OnBuildingDied(Damageable damageable) {
            this.Hide(this.Cleanup, 0.0f);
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
            if (this._building == null || this._building.Damageable == null) {
                return;
            }

            this._building.Damageable.Died -= this.OnBuildingDied;
        }

        protected override void Cleanup() {
            this.ClearEventListeners();

            this._building = null;
            this.OnDestroyed();

            Destroy(this.gameObject);
        }
    }
}
