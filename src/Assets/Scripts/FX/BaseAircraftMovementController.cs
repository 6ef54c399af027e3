/*
 * Banks a visual transform according to how fast its unit's forward direction is turning. Each
 * HandleAircraftMovement call pushes a signed turn rate into a sliding window and averages the
 * window. It then cancels the unit's latest yaw change on the target transform and eases toward a
 * Z roll proportional to the average. Finally it records the unit's forward for the next call.
 * Setup must come before HandleAircraftMovement because it supplies BaseUnit and the rate divisor.
 * SetActive refills or empties the window.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.FX
{
    public abstract class BaseAircraftMovementController : MonoBehaviour
    {
        #region Inspector Variables

        [Header("Rotation Handling")]

        [Tooltip("The transform to apply the rotations to. if empty will use this object's transform")]
        [SerializeField]
        protected Transform TargetTransform;

        [Range(0f, 180f)]
        [Tooltip("The maximum allowed rotation on the Z axis")]
        [SerializeField]
        protected float MaxRotationZ = 60f;

        [Range(0.001f, 1f)]
        [Tooltip("The easing to apply the target rotation on the Z axis with")]
        [SerializeField]
        protected float RotationEasing = 0.09f;

        [Range(0.001f, 1f)]
        [Tooltip("The easing to apply the counter rotation back to 0 on the Y axis with")]
        [SerializeField]
        protected float CounterYRotationEasing = 0.2f;
        
        [Tooltip("Across how many frames to average the rotation delta")]
        [Range(1, 30)]
        [SerializeField] 
        protected int RotationAveragingFrameCount = 3;

        #endregion

        /// <summary>
        /// Mean of the window samples, each in degrees per second divided by the rotation speed.
        /// </summary>
        protected float DeltaRotationAverage;

        protected BaseUnit BaseUnit;

        private float _rotationSpeed;
        private Vector3 _directionBasedRotationVector;

        protected Vector3 CurrentRotationEuler;

        private Vector3 _lastForward;

        /// <summary>
        /// Sliding window of RotationAveragingFrameCount + 1 samples, with the oldest at index 0.
        /// The default of 3 gives 4 samples.
        /// </summary>
        private float[] _lastForwardDeltas;

        protected virtual void Awake() {
            InitializeForwardDeltas(0f);

            if (TargetTransform == null) {
                TargetTransform = transform;
            }

            // Seeds the previous forward so that the first delta measures a turn since Awake, not
            // since the world origin direction.
            _lastForward = TargetTransform.forward;
        }

        private void InitializeForwardDeltas(float defaulDelta) {
            _lastForwardDeltas = new float[RotationAveragingFrameCount + 1];
            for (int i = 0; i < _lastForwardDeltas.Length; i++) {
                _lastForwardDeltas[i] = defaulDelta;
            }
        }

        private void OnDisable() {
            ResetRotation();
        }

        private void ResetRotation() {
            TargetTransform.localRotation = Quaternion.identity;
        }

        public void Setup(BaseUnit unit)
        {
            BaseUnit = unit;
            _rotationSpeed = GetRotationSpeed(unit);
        }

        protected virtual float GetRotationSpeed(BaseUnit unit) {
            return 1f;
        }

        public virtual void HandleAircraftMovement()
        {
            UpdateForwardDeltas();
            DeltaRotationAverage = GetAverageDeltaRotation();

            HandleCounterRotation();

            Vector3 targetRotation = GetTargetRotation();

            UpdateRotation(targetRotation);
            
            _lastForward = BaseUnit.transform.forward;
        }

        protected virtual Vector3 GetTargetRotation() {
            return CalculateDirectionBasedRotation();
        }

        protected virtual void UpdateRotation(Vector3 targetRotation) {
            CurrentRotationEuler = TargetTransform.localRotation.eulerAngles;
            // LerpAngle takes the short way around, so a Y of 350° eases toward 360° rather than
            // spinning back through 180°.
            CurrentRotationEuler.y = Mathf.LerpAngle(CurrentRotationEuler.y, 0f, CounterYRotationEasing);

            TargetTransform.localRotation = Quaternion.Euler(CurrentRotationEuler);
            // Each call closes a fixed fraction of the remaining gap. At 0.09, roughly 9% of it is
            // closed per call, which gives an exponential ease toward the target.
            TargetTransform.localRotation = Quaternion.Slerp(TargetTransform.localRotation, Quaternion.Euler(targetRotation), RotationEasing);
        }

        private float GetLastDeltaRotation()
        {
            float deltaRotation = Vector3.Angle(BaseUnit.transform.forward, _lastForward);
            // Vector3.Angle is unsigned (0–180). The sign of the cross product's y component tells
            // the turn direction, and one direction is made negative.
            if (Vector3.Cross(BaseUnit.transform.forward, _lastForward).y > 0)
                deltaRotation = -deltaRotation;

            return deltaRotation;
        }

        private void UpdateForwardDeltas() {
            int index;
            for (index = 0; index < _lastForwardDeltas.Length - 1; index++) {
                _lastForwardDeltas[index] = _lastForwardDeltas[index + 1];
            }

            int lastIndex = Mathf.Max(0, _lastForwardDeltas.Length - 1);
            // Dividing by fixedDeltaTime turns the per-call angle into a rate. For example, a 2°
            // turn with speed 1 and a 0.02 s step gives 100.
            _lastForwardDeltas[lastIndex] = GetLastDeltaRotation() / _rotationSpeed / Time.fixedDeltaTime;
        }

        private float GetAverageDeltaRotation()
        {
            float average = 0;

            foreach (float item in _lastForwardDeltas)
            {
                float deltaRotation = (float)item; // this hack is to keep resharpers inspections happy. item is already a float

                // Dividing each sample by the count before summing yields the arithmetic mean.
                average += deltaRotation / _lastForwardDeltas.Length;
            }

            return average;
        }

        private void HandleCounterRotation()
        {
            CurrentRotationEuler = TargetTransform.localRotation.eulerAngles;

            // Subtracting the unit's latest yaw change from the local Y keeps the visual on its
            // previous heading for this step. UpdateRotation then eases Y back to 0, which makes
            // the visual lag behind turns.
            TargetTransform.localRotation = Quaternion.Euler(CurrentRotationEuler.x, CurrentRotationEuler.y - GetLastDeltaRotation(), CurrentRotationEuler.z);
        }

        protected Vector3 CalculateDirectionBasedRotation()
        {
            // Roll = -MaxRotationZ × average. With 60 and an average of 0.5 this gives -30. The
            // value is not clamped, so averages above 1 roll past MaxRotationZ.
            _directionBasedRotationVector.Set(TargetTransform.localRotation.x, TargetTransform.localRotation.y, -MaxRotationZ * DeltaRotationAverage);

            return _directionBasedRotationVector;
        }

        public void SetLastForward(Vector3 lastForward) {
            _lastForward = lastForward;
        }

        public void SetActive(bool isActive) {
            if (isActive) {
                // Every slot is filled with the current raw signed angle, so the average starts
                // from that value instead of ramping up from zero.
                InitializeForwardDeltas(GetLastDeltaRotation());
                enabled = true;
            }
            else {
                enabled = false;
                _lastForwardDeltas = new float[0];
            }
        }
    }
}
