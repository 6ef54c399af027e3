/*
 * Moves a pooled citizen away from a given transform until its lifetime ends, it leaves the camera
 * view or its target is gone. RunFrom resets the scale, stores the target and an absolute
 * deadline, and enables the component. Each Update then recalculates a flat flee direction at most
 * every _routeRecalculationTime seconds, bends it away from nearby colliders, turns toward it at a
 * capped rate and moves along it. When the lifetime check or the visibility check fails, the
 * citizen disables itself, shrinks to zero and is recycled to its pool.
 */
using System.Collections;
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.FX
{
    public class Citizen : PoolableMonoBehaviour<Citizen>
    {
        [Tooltip("How fast should the citizen move")]
        [SerializeField]
        [Range(1f, 20f)]
        private float _movementSpeed = 3f;
        [Tooltip("How many degrees does the citizen can rotate in a second")]
        [SerializeField]
        [Range(1, 360)]
        private int _rotatingSpeed = 180;
        [Tooltip("How often should we recalculate route for the citizen (lower time = better quality & more expensive)")]
        [Range(0f, 1f)]
        [SerializeField]
        private float _routeRecalculationTime = 0.2f;
        [Tooltip("How far from the citizen should we check for collisions")]
        [Range(1f, 5f)]
        [SerializeField]
        private float _collisionCheckDistance = 3f;
        [Tooltip("Which layers should we check for collisions with the citizen")]
        [SerializeField]
        private LayerMask _collisionLayerMask = 0b00100010001010000001000000000000;
        [Tooltip("The size of the sphere to cast in order to check for collisions")]
        [Range(0.1f, 3f)]
        [SerializeField]
        private float _collisionSphereSize = 2f;
        [Tooltip("How many iterations do we allow collision check to run (higher = better quality & more expensive)")]
        [Range(0, 10)]
        [SerializeField]
        private int _maxCollisionDetectionIterations = 3;
        [Tooltip("How long should the citizens live before forcefully disappearing, even if still in camera rendering")]
        [Range(1, 10)]
        [SerializeField]
        private int _maxLifetime = 10;
        [Tooltip("The duration of the scale down effect when a citizen is destroyed")]
        [Range(0f, 10f)]
        [SerializeField]
        private float _scaleDownDuration;

        private Transform _runTarget;
        private float _lifetime;
        private Renderer _renderer;
        private Vector3 _runningDirection;
        /// <summary>
        /// A single-slot buffer for OverlapSphereNonAlloc, so each probe reports at most one
        /// collider and allocates nothing.
        /// </summary>
        private readonly Collider[] _colliders = new Collider[1];
        private bool _needRotation;
        private float _nextRecalculationTime;
        private float _nextVisibilityCheckTime;
        private const float VisiblityCheckTime = 1f;

        private void Awake()
        {
            _renderer = gameObject.GetComponentInChildren<Renderer>();
        }

        public void RunFrom(Transform target)
        {
            transform.localScale = Vector3.one;
            _runTarget = target;
            // An absolute deadline: at Time.time 12 with _maxLifetime 10, the citizen expires at
            // time 22.
            _lifetime = Time.time + _maxLifetime;
            enabled = true;
        }

        private void Update()
        {
            RunCitizenLogic();
        }

        private void RunCitizenLogic()
        {
            // A cleared or destroyed target only disables the citizen. It is not shrunk or
            // recycled.
            if (_runTarget == null)
            {
                enabled = false;
                return;
            }

            // Lifetime is checked first, so once the citizen has expired the visibility check is
            // skipped.
            if (!CheckLifetime() || !CheckVisibility())
            {
                StartCoroutine(ScaleDownAndRecycle());
                return;
            }

            RecalculateRoute();
            Rotate();
            transform.position += _runningDirection * _movementSpeed * Time.deltaTime;
        }

        private bool CheckLifetime()
        {
            return Time.time < _lifetime;
        }

        private IEnumerator ScaleDownAndRecycle()
        {
            // Disabling first stops Update from starting this coroutine again every frame. The
            // coroutine itself keeps running on the disabled component.
            enabled = false;

            yield return FastTween.Tween(Vector3.one, Vector3.zero, _scaleDownDuration, size => { transform.localScale = size; }, TweenEases.EaseType.linear);

            Recycle();
        }

        private bool CheckVisibility()
        {
            // Between checks the citizen counts as visible, so one that has left the view can keep
            // running for up to VisiblityCheckTime seconds before it is recycled.
            if (Time.time < _nextVisibilityCheckTime)
                return true;

            _nextVisibilityCheckTime = Time.time + VisiblityCheckTime;
            return Camera.main.AreBoundsVisible(_renderer.bounds);
        }

        private void RecalculateRoute()
        {
            if (Time.time < _nextRecalculationTime)
                return;
            
            _runningDirection = CalculateRunDirection();
            _runningDirection = CalculateCollisions(_runningDirection);
            _needRotation = true;
            _nextRecalculationTime = Time.time + _routeRecalculationTime;
        }

        private void Rotate()
        {
            if(!_needRotation)
                return;

            Vector3 currentDirection = transform.forward;
            // Vector3 equality in Unity is approximate, so rotation stops once forward is close
            // enough to the new direction.
            if (currentDirection == _runningDirection)
            {
                _needRotation = false;
                return;
            }

            // Caps the turn per frame: 180 degrees per second at 60 frames per second allows 3
            // degrees a frame.
            transform.forward = Vector3.RotateTowards(currentDirection, _runningDirection, _rotatingSpeed * Mathf.Deg2Rad * Time.deltaTime, 0);
        }

        private Vector3 CalculateRunDirection()
        {
            // Points from the target to the citizen and drops the vertical part, so citizens flee
            // along the ground.
            Vector3 runningDirection = (transform.position - _runTarget.position).normalized;
            runningDirection.y = 0;
            return runningDirection;
        }

        /// <summary>
        /// Probes a sphere _collisionCheckDistance ahead along the direction. On a hit it adds the
        /// flat direction away from the collider found, renormalizes and probes again, up to
        /// _maxCollisionDetectionIterations extra times (with the default of 3, at most 4 probes).
        /// </summary>
        private Vector3 CalculateCollisions(Vector3 direction, int depth = 0)
        {
            Vector3 checkPosition = transform.position + (direction * _collisionCheckDistance);
            int hits = Physics.OverlapSphereNonAlloc(checkPosition, _collisionSphereSize, _colliders, _collisionLayerMask);
            if (hits == 0)
            {
                return direction;
            }

            Vector3 deltaDirection = (checkPosition - _colliders[0].transform.position).normalized;
            deltaDirection.y = 0;
            direction += deltaDirection;
            direction.y = 0;
            if (depth < _maxCollisionDetectionIterations)
                return CalculateCollisions(direction.normalized, depth + 1);

            return direction;
        }

        /// <summary>
        /// Nothing is reset here. RunFrom restores the scale, target and deadline when the citizen
        /// is reused.
        /// </summary>
        protected override void ResetObject()
        {
        }
    }
}
