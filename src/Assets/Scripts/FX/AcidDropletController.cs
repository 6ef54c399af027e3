/*
 * Flies a droplet along a quadratic Bezier curve from a start point to an end point, bent by a
 * control point, over a given duration. Two inspector curves shape its motion and scale, and the
 * droplet is turned to face its direction of travel. A bone in the middle of the droplet wobbles
 * on a sine wave. ShootDroplet stores the path and starts the flight coroutine, which raises
 * DropHit when the flight ends. Awake must run first, because it caches the transform and the
 * bone's rest position.
 */
using System;
using System.Collections;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.FX
{
    public class AcidDropletController : MonoBehaviour
    {
        private const float PROGRESS_COMPLETE = 1;

        #region Inspector Variables

        [Header("Curves")]

        [Tooltip("The curve describing the droplet's position along its path by progress")]
        [SerializeField]
        private AnimationCurve _dropletMovementAnimationCurve = AnimationCurve.Linear(0, 0, 1, 1);

        [Tooltip("The curve describing the droplet's scale by progress")]
        [SerializeField]
        private AnimationCurve _dropletScaleAnimationCurve = AnimationCurve.Linear(0, 0, 1, 1);

        [Tooltip("The frequency of the droplet loop animation")]
        [SerializeField]
        private float _dropletBoneFrequency = 94f;

        [Tooltip("The magnitude of the droplet loop animation")]
        [SerializeField]
        private float _dropletBoneAmplitude = 0.3f;

        [Header("Animation Bone")]
        [Tooltip("The bone controlling the middle of the droplet")]
        [SerializeField]
        private Transform _dropletAnimationBoneTransform;

        #endregion

        private Vector3 _startPosition;
        private Vector3 _endPosition;
        private Vector3 _controlPoint;
        private Vector3 _boneStartPosition;

        private float _flightDuration;

        private Transform _transform;

        public event Action DropHit;
        
        private void Awake () {
            _transform = transform;
            _boneStartPosition = _dropletAnimationBoneTransform.localPosition;
        }

        public void ShootDroplet(Vector3 startPosition, Vector3 endPosition, Vector3 controlPoint, float flightDuration) {
            _startPosition = startPosition;
            _endPosition = endPosition;
            _controlPoint = controlPoint;
            _flightDuration = flightDuration;
            StartCoroutine(HandleDropletFlightAnimation());
        }

        private IEnumerator HandleDropletFlightAnimation() {
            _transform.position = _startPosition;
            float progress = 0;
            WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

            // Progress grows by deltaTime / duration each frame. For example, a 0.5 second flight
            // at 60 fps adds about 0.033 per frame and takes about 30 frames. The last pass can
            // evaluate at slightly above 1, which is why the call after the loop snaps to exactly
            // 1.
            while(progress <= PROGRESS_COMPLETE) {
                progress += Time.deltaTime / _flightDuration;
                SetDropletTransform(progress);
                yield return waitForEndOfFrame;
            }

            SetDropletTransform(PROGRESS_COMPLETE);
            DropHit.SafeInvoke();
        }

        private void SetDropletTransform(float progress) {
            Vector3 lastPosition = _transform.position;

            _transform.position = GetPositionOnCurve(_dropletMovementAnimationCurve.Evaluate(progress));
            // The droplet faces along its movement since the previous frame, so it points down the
            // curve.
            _transform.forward = _transform.position - lastPosition;
            _transform.localScale = Vector3Util.One * _dropletScaleAnimationCurve.Evaluate(progress);

            // The wobble is driven by Time.time rather than progress, so it runs at a fixed rate
            // whatever the flight duration. It moves the bone up to ±amplitude (0.3 by default)
            // along the local up axis.
            _dropletAnimationBoneTransform.localPosition = _boneStartPosition + Vector3Util.Up  * 
                Mathf.Sin((Time.time) * _dropletBoneFrequency) * _dropletBoneAmplitude;
        }

        /// <summary>
        /// Nested lerps (de Casteljau) give the quadratic Bezier point. At t = 0.5 the point is
        /// 0.25·start + 0.5·control + 0.25·end.
        /// </summary>
        private Vector3 GetPositionOnCurve(float progress) {
            return Vector3.Lerp(Vector3.Lerp(_startPosition, _controlPoint, progress), 
                                  Vector3.Lerp(_controlPoint, _endPosition, progress), progress);
        }
    }
}
