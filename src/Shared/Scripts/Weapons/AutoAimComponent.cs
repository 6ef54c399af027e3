/*
 * Periodically finds the nearest valid target around a weapon's firing point and publishes it as
 * TargetedTransform, TargetDistance and HitPosition for the weapon to read when it fires. Start
 * reads the reach from whichever supported weapon type sits on the same object, adds a fixed
 * buffer and starts one scanning coroutine: the server scans to validate hits and clients scan to
 * predict. Each scan sphere-overlaps the target mask, filters the candidates and keeps the
 * closest. When nothing qualifies, it falls back to a forward raycast against the collision mask.
 * On the owning player's client the chosen unit is highlighted, and that highlight is cleared when
 * the owner dies or this component is destroyed.
 */
using Assets.Scripts.Weapons;
using Assets.Scripts.Units.Monster;
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    public class AutoAimComponent
        : MonoBehaviour
    {
        /// <summary>
        /// When false, HasLineOfFire accepts every candidate without casting a ray.
        /// </summary>
        [Tooltip("Should this weapon check line of sight and collide bullets with environment?")]
        [SerializeField]
        bool _checkForLineOfFire;

        /// <summary>
        /// Delay between passes of BeginScanning; a pass is skipped entirely while IsLockedOnTarget
        /// is set.
        /// </summary>
        [Tooltip("The interval, in seconds, between checks for autoaim target")]
        [Range(0.1f, 1.0f)]
        [SerializeField]
        float _hitscanCheckInterval = 0.2f;

        [Tooltip("Layer mask to check for hit collisions")]
        [SerializeField]
        LayerMask _collisionLayerMask;

        [Tooltip("Layer mask to check for targets to auto aim at")]
        [SerializeField]
        LayerMask _targetLayerMask;

        /// <summary>
        /// Sizes the _hits buffer. If more colliders than this are in range, OverlapSphereNonAlloc
        /// drops the rest, so the nearest unit can be among those not examined.
        /// </summary>
        [Tooltip("The maximum amount of targets to check - higher number means more calculation accuracy but more expensive on CPU")]
        [SerializeField]
        [Range(1, 10)]
        int _maxTargetCheckAmount = 5;

        /// <summary>
        /// Raised on every SetTarget with the found target's transform, or with null when a scan
        /// found nothing and fell back to the forward raycast.
        /// </summary>
        public event Action<Transform> TargetAcquired;

        /// <summary>
        /// Reused result buffer for the overlap query, allocated once in Start so scans do not
        /// allocate.
        /// </summary>
        Collider[] _hits;
        BaseUnit _owningBaseUnit;
        /// <summary>
        /// Unit whose model currently carries the targeted highlight; it is only ever set on the
        /// owning player's client.
        /// </summary>
        BaseUnit _targetedBaseUnit;
        Transform _firingPoint;
        /// <summary>
        /// Scan radius: the weapon's own reach plus AutoAimRangeBuffer, so a hitscan weapon with
        /// FiringRange 20 scans 27.
        /// </summary>
        float _autoAimfiringRange;
        /// <summary>
        /// Optional filter from SetTargetIgnoreEvaluationFunction; a candidate is skipped when it
        /// returns true.
        /// </summary>
        Func<Transform, bool> _shouldIgnoreTargetDelegate;
        Damageable _damageable;

        const float AutoAimRangeBuffer = 7f;
        const int LineOfFireLayerMask = 587858176;

        /// <summary>
        /// Measured from the owning unit rather than the firing point, minus a CharacterController
        /// radius when the target has one; 0 with no target.
        /// </summary>
        public float TargetDistance { get; private set; }
        /// <summary>
        /// After a failed scan this holds whatever collider the forward ray hit, so a non-null
        /// value does not by itself mean a target was found.
        /// </summary>
        public Transform TargetedTransform { get; private set; }
        public Vector3 HitPosition { get; private set; }

        /// <summary>
        /// While true the periodic scan leaves all target values frozen; ForceScanForRewindReplay
        /// still scans.
        /// </summary>
        [HideInInspector]
        public bool IsLockedOnTarget = false;

        void OnDestroy()
        {
            // unitbeingdestroyed can still fire
            TargetAcquired = null;
            // Removes this weapon's highlight from the unit it marked, since nothing else clears
            // it once the component is gone.
            DisableTargetedVisual(_damageable);
        }

        void Start()
        {
            // The buffer size is fixed here, so later changes to _maxTargetCheckAmount do not
            // affect this instance.
            _hits = new Collider[_maxTargetCheckAmount];

            // Every error path below logs and destroys only this component, leaving the weapon
            // itself in place.
            var weapon = GetComponent<BaseWeapon>();
            if (weapon == null)    
            {
                Debug.LogError("Auto aim component attached to non weapon gameobject!", gameObject);
                Destroy(this);
                return;
            }

            // Each supported weapon type exposes its reach through a different member; any other
            // type is rejected.
            if (weapon is HitscanWeapon)
            {
                var hitscanWeapon = weapon as HitscanWeapon;
                _autoAimfiringRange = hitscanWeapon.FiringRange;
            }
            else if (weapon is FlamethrowerWeapon)
            {
                var flamethrowerWeapon = weapon as FlamethrowerWeapon;
                _autoAimfiringRange = (flamethrowerWeapon.PhysicsCastData).ActualRange;
            }
            else if (weapon is BaseBuffAbility)
            {
                var buffAbility = weapon as BaseBuffAbility;
                _autoAimfiringRange = buffAbility.MaxRange;
            }
            else if (weapon is TimedProjectileWeapon)
            {
                var projectileWeapon = weapon as TimedProjectileWeapon;
                _autoAimfiringRange = projectileWeapon.GetMaximumCalculatedDistance();
            }
            else
            {
                Debug.LogError(string.Format("Unsupported weapon type for auto aim component ({0})!", weapon.GetType()), gameObject);
                Destroy(this);
                return;
            }

            // Widens the scan so units slightly out of reach are still tracked;
            // AutoAimHitscanWeapon compares TargetDistance with the unbuffered FiringRange before
            // it counts a hit.
            _autoAimfiringRange += AutoAimRangeBuffer;
            _firingPoint = weapon.FiringPoint;
            _owningBaseUnit = weapon.OwningBaseUnit;
            if (_owningBaseUnit == null)
            {
                Debug.LogErrorFormat("AutoAimComponent {0} on Weapon {1} expected BaseUnit but it is null!", gameObject.name, weapon.name);
                Destroy(this);
                return;
            }

            _damageable = _owningBaseUnit.Damageable;
            if (_damageable == null)
            {
                Debug.LogErrorFormat("AutoAimComponent for unit {0} on Weapon {1} expected Damageable but it is null!", _owningBaseUnit.name, weapon.name);
                Destroy(this);
                return;
            }

            // Server is scanning for hits in order to validate hits
            // Client is scanning in order to predict gameplay effects
            if (_owningBaseUnit.isServer)
            {
                StartCoroutine(BeginScanning());
            }

            // On a host both branches run, but TrySetTargetedVisual starts scanning only when not
            // server, so exactly one scanning coroutine runs per instance.
            if (WelrenexNetworkManager.IsClient)
            {
                TrySetTargetedVisual();
            }
        }

        /// <summary>
        /// Client-side setup: starts the prediction scan on non-server clients and hooks the
        /// owner's death so its highlight gets removed.
        /// </summary>
        void TrySetTargetedVisual()
        {
            // Server is scanning for hits in order to validate hits
            // Client is scanning in order to predict gameplay effects
            if (!_owningBaseUnit.isServer)
            {
                StartCoroutine(BeginScanning());
            }

            if (_damageable == null)
            {
                return;
            }

            _damageable.Died += DisableTargetedVisual;
        }

        public void SetTargetIgnoreEvaluationFunction(Func<Transform, bool> evaluationFunction)
        {
            _shouldIgnoreTargetDelegate = evaluationFunction;
        }

        /// <summary>
        /// Scans immediately, outside the interval and regardless of IsLockedOnTarget, so the
        /// target reflects positions after a lag-compensation rewind.
        /// </summary>
        public void ForceScanForRewindReplay()
        {
            TryGetAutoaimTarget();
        }

        /// <summary>
        /// Runs for the component's lifetime; because it is started on this MonoBehaviour,
        /// destroying the component ends it.
        /// </summary>
        IEnumerator BeginScanning()
        {
            while(true)
            {
                if(!IsLockedOnTarget)
                {
                    TryGetAutoaimTarget();
                }
                yield return new WaitForSeconds(_hitscanCheckInterval);
            }
        }

        /// <summary>
        /// Chooses by straight-line distance from the firing point: if candidates at 8 m and 5 m
        /// both pass every filter, the 5 m one wins.
        /// </summary>
        void TryGetAutoaimTarget()
        {
            var firePoint = _firingPoint.position;

            var resultCount = Physics.OverlapSphereNonAlloc(firePoint, _autoAimfiringRange, _hits, _targetLayerMask);

            Collider closestTarget = null;
            var closestTargetDistance = float.PositiveInfinity;
            for (int i = 0; i < resultCount; i++)
            {
                var candidate = _hits[i];
                if (candidate == null)
                {
                    // Collider only detection, results may contain null colliders
                    continue;
                }

                if (_shouldIgnoreTargetDelegate != null && _shouldIgnoreTargetDelegate(candidate.transform))
                {
                    continue;
                }

                // Only the server skips loot goblins owned by another unit; clients keep them as
                // candidates.
                if (_owningBaseUnit.isServer)
                {
                    var lootGoblin = candidate.GetComponent<LootGoblin>();
                    if (lootGoblin != null && !lootGoblin.IsOwnedByUnit(_owningBaseUnit))
                    {
                        continue;
                    }
                }

                var delta = candidate.transform.position - firePoint;

                // Blocked candidates are dropped before distances are compared, so a nearer unit
                // behind cover loses to a farther visible one.
                if (!HasLineOfFire(firePoint, delta, candidate))
                {
                    continue;
                }

                var cadidateMagnitude = delta.magnitude;

                if (closestTarget == null ||
                    cadidateMagnitude < closestTargetDistance)
                {
                    closestTarget = candidate;
                    closestTargetDistance = cadidateMagnitude;
                }
            }

            // With no valid candidate, HitPosition comes from a straight forward raycast instead.
            if (resultCount == 0 ||
                closestTarget == null)
            {
                ResetTarget(_collisionLayerMask, firePoint, _firingPoint.forward, _autoAimfiringRange);
                return;
            }

            // HitPosition is the target's pivot position, not a surface point.
            HitPosition = closestTarget.transform.position;
            SetTarget(closestTarget, true);
        }

        /// <summary>
        /// Casts along the candidate direction using LineOfFireLayerMask, not _collisionLayerMask.
        /// Any other transform hit first blocks; a ray that hits nothing counts as clear.
        /// </summary>
        bool HasLineOfFire(Vector3 firePoint, Vector3 delta, Collider hit)
        {
            if (!_checkForLineOfFire)
            {
                return true;
            }

            RaycastHit collisionRayHit;
            if(Physics.Raycast(new Ray(firePoint, delta.normalized), out collisionRayHit, _autoAimfiringRange, LineOfFireLayerMask))
            {
                if (collisionRayHit.transform != hit.transform)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// TargetedTransform becomes the collider the forward ray hit, but didFindTarget is false,
        /// so listeners get null and no highlight is shown. On a miss HitPosition keeps its
        /// previous value.
        /// </summary>
        void ResetTarget(LayerMask collisionMask, Vector3 firePoint, Vector3 fireDirection, float range)
        {
            RaycastHit collisionRayHit;
            if (Physics.Raycast(new Ray(firePoint, fireDirection), out collisionRayHit, range, collisionMask))
            {
                HitPosition = collisionRayHit.point;
                SetTarget(collisionRayHit.collider, false);
                return;
            }

            SetTarget(null, false);
        }

        /// <summary>
        /// Single point where target state changes: recomputes TargetDistance, updates the
        /// highlight, then notifies listeners.
        /// </summary>
        void SetTarget(Collider target, bool didFindTarget)
        {
            if (target == null || _owningBaseUnit == null)
            {
                TargetDistance = 0f;
            }
            else
            {
                var controller = target as CharacterController;
                var radiusOffset = 0f;
                if (controller != null)
                {
                    radiusOffset = controller.radius;
                }

                // Example: with the owner 10 m from the target's centre and a 0.5 controller
                // radius, TargetDistance is 9.5.
                TargetDistance = (_owningBaseUnit.transform.position - target.transform.position).magnitude - radiusOffset;
            }

            TargetedTransform = target != null ? target.transform : null;

            HandleTargetedUnitDisplay(TargetedTransform, didFindTarget);

            TargetAcquired.SafeInvoke(didFindTarget ? TargetedTransform : null, true);
        }

        /// <summary>
        /// Highlights only on the client that owns this unit, and only once the local player
        /// controller exists.
        /// </summary>
        void HandleTargetedUnitDisplay(Transform targetTransform, bool shouldShowTargetedVisual)
        {
            if (Assets.Scripts.Player.Controller.PlayerControllerClient.Me == null ||
                _owningBaseUnit == null ||
                !_owningBaseUnit.IsMine)
            {
                return;
            }

            SetTargetedVisual(shouldShowTargetedVisual, targetTransform);
        }

        /// <summary>
        /// With show true, the highlight moves from the previous unit to the BaseUnit on
        /// targetedTransform. With show false, the current unit's highlight is cleared and
        /// forgotten, and targetedTransform is ignored.
        /// </summary>
        void SetTargetedVisual(bool show, Transform targetedTransform)
        {
            if (show)
            {
                if (targetedTransform == null)
                {
                    return;
                }

                var baseUnit = targetedTransform.GetComponent<BaseUnit>();
                // The old unit is unhighlighted only when switching to a different BaseUnit, so
                // retargeting the same unit leaves its highlight on.
                if (baseUnit != null &&
                    baseUnit != _targetedBaseUnit &&
                    _targetedBaseUnit != null)
                {
                    _targetedBaseUnit.VisualController.BaseUnitModel.SetTargeted(false);
                }

                _targetedBaseUnit = baseUnit;
            }

            if (_targetedBaseUnit == null)
            {
                return;
            }

            _targetedBaseUnit.VisualController.BaseUnitModel.SetTargeted(show);
            if (!show)
            {
                _targetedBaseUnit = null;
            }
        }

        /// <summary>
        /// Serves as the owner's Died handler and as OnDestroy cleanup; the argument's transform is
        /// irrelevant because hiding ignores it.
        /// </summary>
        void DisableTargetedVisual(Damageable damageable)
        {
            if (_owningBaseUnit == null ||
                _owningBaseUnit == false ||
                !_owningBaseUnit.IsMine)
            {
                return;
            }

            SetTargetedVisual(false, damageable != null ? damageable.transform : null);
        }
    }
}
