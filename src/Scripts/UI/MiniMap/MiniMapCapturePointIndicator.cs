/*
 * Marks a CapturePoint until it is captured. Setup subscribes to the Captured event, places the
 * marker once and fades it in. On capture the marker fades to alpha 0 and passes Cleanup to the
 * fade as its callback. Cleanup unsubscribes, raises Destroyed and destroys the object.
 */
using Assets.Scripts.UI.MiniMap;
using UnityEngine;

namespace UI.MiniMap {
    public class MiniMapCapturePointIndicator : MiniMapBaseIndicator {
        private CapturePoint _capturePoint;

        public void Setup(CapturePoint capturePoint, Vector2 miniMapSize, Rect activeSegmentRect) {
            this._capturePoint = capturePoint;
            this._capturePoint.Captured += this.OnPointCaptured;

            this.FollowTarget = capturePoint.transform;
            this.MiniMapSize = miniMapSize;
            this.ActiveSegmentRect = activeSegmentRect;

            this.PositionIndicator(this.ConvertWorldPositionToMiniMapPosition(this.FollowTarget.position));

            this.Show();
        }

        private void OnPointCaptured(CapturePoint capturePoint) {
            this.Hide(this.Cleanup, 0.0f);
        }

        public override void Show(System.Action callback = null) {
            this.gameObject.SetActive(true);

            this.StopAllCoroutines();
            this.StartCoroutine(this.FadeIn());
        }

        public override void Hide(System.Action callback = null, float targetAlpha = 0f) {
            // Stopping coroutines first prevents a running fade-in from fighting the fade-out.
            this.StopAllCoroutines();
            this.StartCoroutine(this.FadeOut(callback, targetAlpha));
        }

        protected override void ClearEventListeners() {
            // After Cleanup, _capturePoint is null, so the second call from OnDestroy returns
            // here.
            if (this._capturePoint == null) {
                return;
            }
            
            this._capturePoint.Captured -= this.OnPointCaptured;
        }

        protected override void Cleanup() {
            this.ClearEventListeners();

            this._capturePoint = null;

            this.OnDestroyed();

            Destroy(this.gameObject);
        }
    }
}
