/*
 * Implements a tap-to-target artillery weapon. Setting IsListeningToTap on shows the range
 * indicator, zooms the camera out and raises OnTapListeningStartedClient. TryActivate then needs
 * listening on and an input command, and it resolves the target. The owner raycasts from the mouse
 * and writes the point into input.Target, while the server reads it from input.Target.
 * Out-of-range or over-UI taps are handled per _outOfRangeTapHandling. The unit then turns toward
 * the target and fires through the base class, and movement, rotation and ability input are locked
 * for _activationDelayTime. Disabling ability activation switches listening off.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons.Utils;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    [Beebyte.Obfuscator.Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class ActivatedTapArtilleryProjectileWeapon : ArtilleryProjectileWeapon, ITappable
    {

        /// <summary>
        /// Static events, shared by every instance, that carry the owning unit.
        /// </summary>
        public static event Action<BaseUnit> OnTapListeningStartedClient;
        public static event Action<BaseUnit> OnTapListeningEndedClient;

        [SerializeField]
        [JsonProperty]
        [Tooltip("How to handle taps outside of the maximum range")]
        private OutOfRangeTapResolveType _outOfRangeTapHandling;
        [SerializeField]
        [JsonProperty]
        [Range(0.0f, 5.0f)]
        protected float _activationDelayTime;

        private Vector3 _positionAtGroundLevel;
        /// <summary>
        /// When set, a tap counts only if the cursor ray passes through this transform.
        /// </summary>
        private Transform _target;

        private bool _isListeningToTap;
        public bool IsListeningToTap
        {
            get { return _isListeningToTap; }
            set
            {
                // No-op assignments are ignored, and listening cannot be turned on while ability
                // activation is disabled; turning it off is always allowed.
                if (_isListeningToTap == value || (IsAbilityActivationDisabled && value)) return;
                _isListeningToTap = value;
                SetRangeIndicatorForcfullyActive(value);
                if (value)
                {
                    PreActivationAnimation();
                    OnTapListeningStartedClient.SafeInvoke(OwningBaseUnit, true);
                }
                else
                {
                    PostActivationAnimation();
                    OnTapListeningEndedClient.SafeInvoke(OwningBaseUnit, true);
                }
            }
        }

        protected override void Start()
        {
            base.Start();
            // On death the ended event is raised, but _isListeningToTap itself is left unchanged.
            OwningBaseUnit.Damageable.Died += _ => OnTapListeningEndedClient.SafeInvoke(OwningBaseUnit, true);
        }

        public override bool TryActivate(bool isFirstExecution, PlayerInputCommandInput input = null)
        {
            if(IsAbilityActivationDisabled)
                return false;

            if (!IsListeningToTap)
            {
                Debug.LogWarning("Attempted to activate tap ability without tapping.");
                return false;
            }

            if (input == null)
            {
                Debug.LogError("Input null in ActivatedTapArtilleryProjectileWeapon activation for controlling player!");
                return false;
            }

            // The owner picks the target from the cursor. Its y is flattened to 0 so the crosshair
            // sits on the ground plane, and it is written into the input command.
            if (OwningBaseUnit.IsMine)
            {
                Ray ray = CameraManager.instance.GameCamera.ScreenPointToRay(Input.mousePosition);
                // Missing the required target fails before listening is cleared, so the player can
                // tap again.
                if (_target != null && !IsTargetHit(_target, ray))
                {
                    return false;
                }
                RaycastHit hit;
                // A ray that hits nothing stops the zoom and fails, still leaving listening on.
                if (!Physics.Raycast(ray, out hit, float.PositiveInfinity, int.MinValue))
                {
                    if(isClient)
                        StopZoom();
                    return false;
                }

                Vector3 targetPosition = hit.point;
                targetPosition.y = 0;
                ArtilleryCrosshair.transform.position = targetPosition;
                input.Target = targetPosition.ToVector2();
            }
            else if (OwningNetworkIdentity.isServer)
            {
                ArtilleryCrosshair.transform.position = input.Target.AsVector3();
            }

            // Listening ends here, before the range check, so a cancelled out-of-range tap also
            // ends it.
            IsListeningToTap = false;
            // Check if we have tapped out of range of the weapon
            if (MaxDistance > 0 || input.IsOverUiElement)
            {
                Vector3 directionOfShot = AimPosition - OwningBaseUnit.transform.position;
                if (directionOfShot.magnitude > MaxDistance || input.IsOverUiElement)
                {
                    switch (_outOfRangeTapHandling)
                    {
                        //Do nothing, hide the cursor and wait for input
                        case OutOfRangeTapResolveType.Cancel:
                        default:
                            if (isClient)
                                CameraManager.instance.StopOverrideZoom();
                            return false;

                        //Instead of restricting players from firing when tapping outside of the range, 
                        //we support them by finding the nearest point along this vector that would still be within range and fire at it
                        case OutOfRangeTapResolveType.SelectedNearestTarget:
                            // This case clamps the shot onto the max range along the tap
                            // direction. With the unit at (0,0,0), MaxDistance 10 and a tap at
                            // (30,0,40), which is 50 away, the crosshair moves to (6,0,8).
                            ArtilleryCrosshair.transform.position = OwningBaseUnit.transform.position + (directionOfShot.normalized) * MaxDistance;
                            input.Target = ArtilleryCrosshair.transform.position.ToVector2();
                            break;
                    }
                }
            }

            // The range indicator is forced on only for the duration of base.TryActivate and is
            // released again below.
            SetRangeIndicatorForcfullyActive(true);
            _positionAtGroundLevel = transform.position;
            _positionAtGroundLevel.y = 0;
            // The unit faces the target from the weapon's ground-level position, so height
            // differences do not tilt it.
            OwningBaseUnit.transform.forward = (input.TargetAsVector3 - _positionAtGroundLevel).normalized;
            // The crosshair is reset to the input target because the base weapon fires at
            // AimPosition.
            ArtilleryCrosshair.transform.position = input.TargetAsVector3;
            bool success = base.TryActivate(isFirstExecution, input);
            if (success)
            {
                // With a delay of 0, no locks are added.
                if (_activationDelayTime > 0)
                {
                    OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.AbilityInputLock, _activationDelayTime, 1);
                    OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.RotationLock, _activationDelayTime, 1);
                    OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.MovementLock, _activationDelayTime, 1);
                }
                PostActivationAnimation();
            }

            SetRangeIndicatorForcfullyActive(false);
            return success;
        }

        /// <summary>
        /// A null argument clears the target. Otherwise the target clears itself when that
        /// Damageable dies.
        /// </summary>
        public void SetTargetDamageable(Damageable targetDamageable)
        {
            if (targetDamageable == null)
            {
                _target = null;
                return;
            }
            _target = targetDamageable.transform;
            targetDamageable.Died += _ => { _target = null; };
        }

        private bool IsTargetHit(Transform target, Ray ray)
        {
            // RaycastAll returns every hit along the ray on the given layers, so objects in front
            // of the target do not block the check.
            RaycastHit[] raycastHits = Physics.RaycastAll(ray, float.PositiveInfinity, 74496);
            return System.Linq.Enumerable.Any(raycastHits, (RaycastHit raycastHit) => raycastHit.transform == target);
        }

        /// <summary>
        /// Camera changes run only on clients; pre-activation zooms out to cover MaxDistance.
        /// </summary>
        protected virtual void PostActivationAnimation()
        {
            if(!isClient)
                return;
            CameraManager.instance.StopOverrideZoom();
        }

        protected virtual void PreActivationAnimation()
        {
            if(!isClient)
                return;
            ZoomOut(MaxDistance);
        }

        /// <summary>
        /// After the base class updates the activation state, an active tap listen is cancelled if
        /// activation became disabled.
        /// </summary>
        protected override void SetAbilityActivationState(bool isActive)
        {
            base.SetAbilityActivationState(isActive);
            DisableListeningToTapOnAbilityActivationDisabled();
        }

        private void DisableListeningToTapOnAbilityActivationDisabled()
        {
            if(!_isListeningToTap || !IsAbilityActivationDisabled)
                return;
            IsListeningToTap = false;
        }
    }
}
