/*
 * Tilts an aircraft model according to its motion. GetTargetRotation starts from the base class's
 * direction-based rotation and pitches it toward a blend of local acceleration and speed, by up to
 * _maxForwardRotationX degrees scaled by that blend's length, capped at 1. UpdateRotation applies
 * the base rotation and then banks on Z in proportion to the yaw change since its previous call.
 * The MovementParameterCalculator is built in Awake from RotationAveragingFrameCount and the start
 * position. It supplies local speed and acceleration each time a target rotation is computed.
 */
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.FX
{
    public class HelicopterMovementController : BaseAircraftMovementController
    {
        private const float FULL_MAGNITUDE_DELTA = 1f;

        private Vector3[] _lastPositions;
        private Vector3[] _lastSpeeds;
        private Vector3 _averageAcceleration;
        private Vector3 _averageSpeed;
        /// <summary>
        /// Yaw seen by the previous UpdateRotation, used to measure turning for banking.
        /// </summary>
        private float _lastTargetRotationY;

        private MovementParameterCalculator _movementParameterCalculator;

        [Range(0, 180)]
        [Tooltip("The maximum allowed forward rotation on the X axis")]
        [SerializeField] private float _maxForwardRotationX = 30;

        [Range(0, 1)]
        [Tooltip("The ratio of the affects of acceleration and magnitude. 0 means only acceleration affects rotation, 1 means only speed affects it")]
        [SerializeField] private float _accelerationSpeedRatio = 0.3f;

        [Range(0, 100)]
        [Tooltip("A magnitude divisor for adjusting the influence of the unit's speed on the rotation")]
        [SerializeField] private float _speedMagnitudeDivisor = 25;

        [Range(0, 100)]
        [Tooltip("A magnitude multiplier for adjusting the banking (rotation on Z axis) rotation behaviour")]
        [SerializeField] private float _bankingMultiplier = 15;

        #region Unity Methods

        protected override void Awake()
        {
            base.Awake();

            _movementParameterCalculator = new MovementParameterCalculator(RotationAveragingFrameCount, transform.position);
        }

        #endregion

        protected override Vector3 GetTargetRotation()
        {
            Vector3 directionBasedRotation = CalculateDirectionBasedRotation();
            Vector3 directionBasedDirection = Quaternion.Euler(directionBasedRotation) * Vector3Util.Forward;
            Vector3 accelerationBasedDirection = CalculateAccelerationBasedDirection();

            // Axis toward which the heading is pitched, built from the unit's forward vector with
            // the acceleration direction as the up hint.
            Vector3 accelerationRotationAxis = Quaternion.LookRotation(TargetTransform.forward, accelerationBasedDirection.normalized) * TargetTransform.forward;
            // RotateTowards takes radians. A blend length of 0.5 with a 30° maximum gives 15°,
            // about 0.26 rad.
            float accelerationBasedRotationOnX = accelerationBasedDirection.magnitude * _maxForwardRotationX * Mathf.Deg2Rad;

            Vector3 targetRotationDirection = Vector3.RotateTowards(directionBasedDirection, accelerationRotationAxis, accelerationBasedRotationOnX, FULL_MAGNITUDE_DELTA);

            return Quaternion.LookRotation(targetRotationDirection).eulerAngles;
        }

        protected override void UpdateRotation(Vector3 targetRotation)
        {
            base.UpdateRotation(targetRotation);

            // Reads the rotation the base class just applied, so banking builds on that result.
            CurrentRotationEuler = TargetTransform.localRotation.eulerAngles;

            float yChange = CurrentRotationEuler.y - _lastTargetRotationY;
            _lastTargetRotationY = CurrentRotationEuler.y;

            // Roll eases toward -MaxRotationZ × _bankingMultiplier × yChange. With MaxRotationZ 1,
            // multiplier 15 and a yaw change of +2°, the target is -30°.
            TargetTransform.localRotation = Quaternion.Euler(CurrentRotationEuler.x, CurrentRotationEuler.y,
                Mathf.LerpAngle(CurrentRotationEuler.z, -MaxRotationZ * _bankingMultiplier * yChange, RotationEasing));
        }

        private Vector3 CalculateAccelerationBasedDirection()
        {
            _movementParameterCalculator.CalculateMovementParameters(TargetTransform, BaseUnit);

            // A ratio of 0.3 weights acceleration 70% and speed divided by _speedMagnitudeDivisor
            // 30%. The normalized result is scaled by the mean of the raw speed and acceleration
            // magnitudes, capped at 1, so magnitudes of 1 and 0.4 give length 0.7.
            return Vector3.Lerp(_movementParameterCalculator.AccelerationLocal,
                _movementParameterCalculator.SpeedLocal / _speedMagnitudeDivisor, _accelerationSpeedRatio).normalized
                * Mathf.Min((_movementParameterCalculator.SpeedLocal.magnitude + _movementParameterCalculator.AccelerationLocal.magnitude) / 2f, 1f);
        }
    }
}
