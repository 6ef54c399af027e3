/*
 * Holds settings for a from-to animation of emitted objects. These are inspector values for
 * emission count, durations, interval, start rotation, rotation speed, scale variance and per-axis
 * position and scale curves, and they are exposed as read-only properties. It also has public
 * fields for endpoint vectors and a target transform. The class moves nothing itself, and its
 * empty ResetObject leaves all values as they are when a pooled instance is reused.
 */
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;

namespace Assets.Scripts.FX
{
    public class FromToAnimationObject : PoolableMonoBehaviour<FromToAnimationObject>, IPoolableObject<FromToAnimationObject>
    {
        /// <summary>
        /// Stored as x = minimum and y = maximum, so the default means 5 to 10 objects.
        /// </summary>
        [Header("Animation Properties")]
        [Tooltip("The amount of objects to emit on every destruction (min, max)")]
        [SerializeField] private Vector2 _emissionCountMinMax = new Vector2(5, 10);

        [Range(0, 2)]
        [Tooltip("The duration of the from to animation of each emitted object, in seconds")]
        [SerializeField] private float _fromToAnimationDuration = 0.3f;

        /// <summary>
        /// The Range attribute only limits inspector editing to 0–1 seconds; it is not enforced in
        /// code.
        /// </summary>
        [Range(0, 1)]
        [Tooltip("The variance of duration of the from to animation of each emitted object, in seconds")]
        [SerializeField] private float _fromToAnimationDurationVariance = 0.2f;

        [Range(0, 2)]
        [Tooltip("The interval between emissions in seconds")]
        [SerializeField] private float _emissionInterval = 0.08f;

        [Tooltip("Indicates whether start rotation should be randomized")]
        [SerializeField] private bool _randomizeStartRotation = true;

        /// <summary>
        /// Both rotation bounds default to zero per axis, so there is no spin unless they are set.
        /// </summary>
        [Tooltip("The minimum rotation per second to apply to the object")]
        [SerializeField] private Vector3 _rotationSpeedMin = Vector3Util.Zero;

        [Tooltip("The maximum rotation per second to apply to the object")]
        [SerializeField] private Vector3 _rotationSpeedMax = Vector3Util.Zero;

        /// <summary>
        /// Defaults to 0, meaning every object starts at the same scale.
        /// </summary>
        [Tooltip("The variance in start scale")] [SerializeField]
        private float _startScaleVariance;

        [Tooltip("Curve describing base movement of the object on its local X axis")]
        [Header("Curves")]
        [SerializeField] private AnimationCurve _localXPositionCurve;

        [Tooltip("Curve describing base movement of the object on its local Y axis")]
        [SerializeField] private AnimationCurve _localYPositionCurve;

        [Tooltip("Curve describing base movement of the object on its local Z axis")]
        [SerializeField] private AnimationCurve _localZPositionCurve;

        [Tooltip("Curve describing scale of the object across time")]
        [SerializeField] private AnimationCurve _scaleCurve;

        /// <summary>
        /// Public per-instance values with no defaults; nothing in this class reads or writes them.
        /// </summary>
        public Vector3 FromToX;
        public Vector3 FromToY;
        public Vector3 FromToZ;
        public Vector3 LastToPosition;
        public Transform ToTransform;

        public Vector2 EmissionCountMinMax => _emissionCountMinMax;
        public float FromToAnimationDuration => _fromToAnimationDuration;
        public float FromToAnimationDurationVariance => _fromToAnimationDurationVariance;
        public float EmissionInterval => _emissionInterval;
        public AnimationCurve LocalXPositionCurve => _localXPositionCurve;
        public AnimationCurve LocalYPositionCurve => _localYPositionCurve;
        public AnimationCurve LocalZPositionCurve => _localZPositionCurve;
        public AnimationCurve ScaleCurve => _scaleCurve;
        public Vector3 RotationSpeedMin => _rotationSpeedMin;
        public Vector3 RotationSpeedMax => _rotationSpeedMax;
        public bool RandomizeStartRotation => _randomizeStartRotation;
        public float StartScaleVariance => _startScaleVariance;

        /// <summary>
        /// Nothing is reset, so fields set on one use remain on the next.
        /// </summary>
        protected override void ResetObject() { }
    }
}
