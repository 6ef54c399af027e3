using UnityEngine;
using Assets.Scripts.Utils;

namespace Assets.Scripts.FX
{
    /// <summary>
    /// Class that calculates properties of movement, such as speed and acceleration
    /// it does it by keeping track of the last 'set count' of positions and calculates speed and acceleration based on those
    /// we need this because unity has a problem with velocity calculation using LateUpdate, since it doesn't update
    /// once per frame like Update, so it actually 'looks' slower than what it is
    /// </summary>
    public class MovementParameterCalculator
    {
        #region Fields And Propertis

        private const int DEFAULT_BUFFERS_SIZE = 5;

        public Vector3[] LastPositions;
        public Vector3[] LastSpeeds;

        public Vector3 AverageAcceleration;
        public Vector3 AverageSpeed;

        public float AverageSpeedMagnitude;

        public Vector3 AccelerationLocal;
        public Vector3 SpeedLocal;

        private Vector3 _currentSpeed;

        #endregion Fields And Propertis

        #region Init

        public MovementParameterCalculator(int bufferSize, Vector3 initialPosition)
        {
            Setup(initialPosition, bufferSize);
        }

        /// <summary>
        /// Buffers hold buffersSize + 1 entries, all seeded with the start position and zero speed,
        /// so early averages see no jump from the origin. buffersSize must be at least 1. With 0,
        /// the acceleration average divides by zero and UpdateBuffer indexes -1.
        /// </summary>
        public void Setup(Vector3 initialPosition, int buffersSize = DEFAULT_BUFFERS_SIZE)
        {
            LastPositions = new Vector3[buffersSize + 1];
            LastSpeeds = new Vector3[buffersSize + 1];

            for (int i = 0; i < LastPositions.Length; i++)
            {
                LastPositions[i] = initialPosition;
                LastSpeeds[i] = Vector3.zero;
            }
        }
        #endregion Init

        #region API

        /// <summary>
        /// Calculate movement params of the given unit
        /// </summary>
        /// <param name="targetTransform"></param>
        /// <param name="baseUnit"></param>
        public void CalculateMovementParameters(Transform targetTransform, BaseUnit baseUnit)
        {
            // Shifts before writing, so the newest sample is always at the last index and the
            // oldest at 0.
            PromoteBufferFrame();

            UpdateBuffer(baseUnit.transform.position);

            //calculate the movement params
            AverageAcceleration = Vector3Util.Zero;
            AverageSpeed = Vector3Util.Zero;
            AverageSpeedMagnitude = 0;
            // Speeds are per-call position deltas, not per second. Acceleration sums differences
            // of neighbouring speeds, so there are Length - 1 terms. With 6 entries, AverageSpeed
            // is the sum over 6 and AverageAcceleration the sum over 5.
            for (int i = LastSpeeds.Length - 1; i >= 0; --i)
            {
                _currentSpeed = LastSpeeds[i];
                AverageSpeed += _currentSpeed;
                AverageSpeedMagnitude += _currentSpeed.magnitude;

                if (i == 0) { continue; }
                AverageAcceleration += (LastSpeeds[i] - LastSpeeds[i - 1]);
            }

            AverageSpeed /= LastSpeeds.Length;
            AverageSpeedMagnitude /= LastSpeeds.Length;
            AverageAcceleration /= (LastSpeeds.Length - 1);

            AccelerationLocal = targetTransform.rotation * AverageAcceleration;
            // Normalises speed by the unit's calculated movement speed. A zero value gives
            // infinite or NaN components.
            SpeedLocal = targetTransform.rotation * AverageSpeed / baseUnit.MovementController.CalculatedMovementSpeed;
        }

        #endregion API

        #region Internal methods

        /// <summary>
        /// Promote speed and position buffer frame
        /// </summary>
        private void PromoteBufferFrame()
        {
            for (int i = 0; i < LastPositions.Length - 1; ++i)
            {
                LastPositions[i] = LastPositions[i + 1];
                LastSpeeds[i] = LastSpeeds[i + 1];
            }
        }

        /// <summary>
        /// Update the buffer to the current position
        /// </summary>
        /// <param name="lastPosition"></param>
        public void UpdateBuffer(Vector3 lastPosition)
        {
            LastPositions[LastPositions.Length - 1] = lastPosition;
            // Speed is the delta from the previously stored position.
            LastSpeeds[LastSpeeds.Length - 1] = lastPosition - LastPositions[LastPositions.Length - 2];
        }

        #endregion Internal methods
    }
}
