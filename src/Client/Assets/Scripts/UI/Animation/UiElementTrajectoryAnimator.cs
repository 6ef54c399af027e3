/*
 * Flies UI elements from a start to an end position over a set duration. Inspector curves drive
 * position, scale and Euler rotation, and a deviation curve bends the target.
 * AnimateWithInstantiatePrefab spawns ParticlesAmount prefab copies spaced by
 * DelayBetweenInstantiation, each with its own flight coroutine; AnimateElement flies one given
 * Transform. Every finished flight raises ElementReachedTarget, while FirstTimeReachedTarget fires
 * once until the next prefab animation resets the flag. All flights are coroutines on this
 * component, so deactivating or destroying its GameObject stops them mid-way.
 */
using System;
using System.Collections;
using Assets.Scripts.Data;
using UnityEngine;

namespace Cobra.Script.UI.Animation
{
    /// <summary>
    /// Script responsible for animating <see cref="RectTransform"/> between <see cref="Vector3"/> positions
    /// </summary>
    public class UiElementTrajectoryAnimator : MonoBehaviour
    {
        [Tooltip("Parent canvas to play animation in")]
        [SerializeField] private Transform _parentForAnimatedPrefabs;
        [Tooltip("Animation duuration")]
        [SerializeField] private float _animationDuration;
        [Tooltip("Curve represents object's movement. Y axis: distance between object to animation target")]
        [SerializeField] private AnimationCurve _movementCurve;
        [Tooltip("Curve represents object's scale over animation")]
        [SerializeField] private AnimationCurve _scaleOverDistanceCurve;
        [Tooltip("Animated element's X rotation over distance")]
        [SerializeField] private AnimationCurve _rotationXOverDistance;
        [Tooltip("Animated element's Y rotation over distance")]
        [SerializeField] private AnimationCurve _rotationYOverDistance;
        [Tooltip("Animated element's Z rotation over distance")]
        [SerializeField] private AnimationCurve _rotationZOverDistance;
        [Tooltip("Curve describes target deviation from original position during animation")]
        [SerializeField] private AnimationCurve _targetDeviationCurve;
        [Tooltip("How far target deviates from original position by X axis")]
        [Range(-1000f,1000f)]
        [SerializeField] private float _targetXMaxDeviation;
        [Tooltip("How far target deviates from original position by Y axis")]
        [SerializeField][Range(-1000f,1000f)] 
        private float _targetYMaxDeviation;
        [Tooltip("Prefab to instantiate during animation")]
        [SerializeField] private GameObject _animatedPrefab;

        /// <summary>
        /// Set to 1 in Awake. Only AnimationDuration uses it, so it affects AnimateElement but not
        /// prefab flights or GetFlyingAnimationDurationForAmount.
        /// </summary>
        public float AnimationDurationMultiplier;
        
        private bool _isFirstReached;

        /// <summary>
        /// For example, a base duration of 0.5 s with multiplier 2 gives a 1 s flight.
        /// </summary>
        public float AnimationDuration => _animationDuration * AnimationDurationMultiplier;

        public event Action ElementReachedTarget;
        public event Action FirstTimeReachedTarget;
        
        private void Awake()
        {
             AnimationDurationMultiplier = 1;
        }

        public void AnimateWithInstantiatePrefab(PrefabTrajectoryAnimationRequest request)
        {
            // Only the prefab path resets this flag. An AnimateElement flight raises
            // FirstTimeReachedTarget only if no earlier flight has already set it.
            _isFirstReached = false;
            StartCoroutine(AnimateElementsFlight(request, _parentForAnimatedPrefabs, _animationDuration, true));
        }

        public void AnimateElement(ExistsElementTrajectoryAnimationRequest request)
        {
            StartCoroutine(InternalAnimateElementFlight(request.ElementToAnimate, Time.time, AnimationDuration, request));
        }

        private Transform InstantiateAnimatedPrefab(GameObject prefab, Transform parentTransform, bool parentToTransform)
        {
            if(prefab == null)
                return null;
            
            // When parentToTransform is false the copy is instantiated with no parent.
            var parent = parentToTransform ? parentTransform : null;
            var prefabInstance = Instantiate(prefab, parent, false).GetComponent<Transform>();
            
            return prefabInstance;
        }

        private IEnumerator AnimateElementsFlight(PrefabTrajectoryAnimationRequest request, Transform parentTransform, float animationDuration, bool parentToCanvas)
        {
            for (int i = 0; i < request.ParticlesAmount; i++)
            {
                Transform prefabInstance = InstantiateAnimatedPrefab(_animatedPrefab, parentTransform, parentToCanvas);
                
                StartCoroutine(InternalAnimateElementFlight(prefabInstance, Time.time, animationDuration, request));
                // The wait also follows the last spawn, so this coroutine ends one delay after the
                // final particle starts.
                yield return new WaitForSeconds(request.DelayBetweenInstantiation);
            }
        }
        
        private IEnumerator InternalAnimateElementFlight(Transform element,
            float initialTime,
            float duration,
            BaseTrajectoryAnimationRequest baseRequest)
        {
            float timeFactor = 0;

            do
            {
                // Normalised progress: with a 2 s duration and 1.5 s elapsed, timeFactor is 0.75.
                // Scale, movement and deviation curves are sampled at this value.
                timeFactor = (Time.time - initialTime) / duration;
                float movementFactor = _movementCurve.Evaluate(timeFactor);

                // Scale over distance
                element.transform.localScale = Vector3.one * _scaleOverDistanceCurve.Evaluate(timeFactor);
                
                // Rotation over distance
                Vector3 elementRotation = element.eulerAngles;
                // Rotation curves are sampled at movementFactor rather than at time, and map 1 to
                // a full turn: a value of 0.25 gives 90 degrees.
                elementRotation.x = _rotationXOverDistance.Evaluate(movementFactor) * 360;
                elementRotation.y = _rotationYOverDistance.Evaluate(movementFactor) * 360;
                elementRotation.z = _rotationZOverDistance.Evaluate(movementFactor) * 360;
                element.eulerAngles = elementRotation;
                
                // Target deviation
                Vector3 deviatedTargetPosition = baseRequest.ToPosition;
                
                var evaluatedTargetDeviation =  _targetDeviationCurve.Evaluate(timeFactor);
                // The deviation offsets only X and Y. For example, a curve value of 0.5 with a max
                // deviation of 200 shifts the target by 100 units.
                deviatedTargetPosition.x += evaluatedTargetDeviation * _targetXMaxDeviation;
                deviatedTargetPosition.y += evaluatedTargetDeviation * _targetYMaxDeviation;
                

                // Position over distance (MUST be the last statement)
                element.position = Vector3.Lerp(
                    baseRequest.FromPosition,
                    deviatedTargetPosition,
                    movementFactor);
            
                // The condition is tested after the body, so the last pass samples the curves just
                // past timeFactor 1. Vector3.Lerp clamps movementFactor to [0,1], so the element
                // ends at the deviated target.
                yield return null;
            } 
            while (timeFactor <= 1);

            if (baseRequest.DestroyWhenTargetReached)
            {
                Destroy(element.gameObject);
            }

            // This flag is shared by all concurrent flights, so only the first one to finish
            // raises FirstTimeReachedTarget.
            if (!_isFirstReached)
            {
                FirstTimeReachedTarget.SafeInvoke();
                _isFirstReached = true;
            }
                
            ElementReachedTarget.SafeInvoke();
        }

        public float GetFlyingAnimationDurationForAmount(int amount, float delayBetweenInstances)
        {
            // Total time until the last copy lands: duration 1 s, amount 5 and delay 0.1 s give 1
            // + 4 × 0.1 = 1.4 s. An amount of 0 or 1 gives just the duration. It uses the base
            // duration without the multiplier.
            return _animationDuration + (Mathf.Max(0, amount - 1) * delayBetweenInstances);
        }
    }
}
