/*
 * Tracks whether a unit is in artillery mode and holds the single crosshair that this mode steers.
 * The crosshair comes from the first registered ability that carries an IArtilleryWeapon with a
 * crosshair. While the mode is on, the movement controller passes rotation and movement input to
 * the two TryHandle methods, and a true result stops normal handling. SetArtilleryMode switches
 * the crosshair and the camera follow target, then raises ArtilleryModeSet.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using SRF;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Controllers {
	public class BaseUnitArtilleryController : BaseUnitController {
		public ArtilleryCrosshair Crosshair { get; private set; }
		public bool IsArtilleryMode { get; private set; }

		public bool ShouldArtilleryModeMoveToClosestMonster {
			// True only for units that are neither the Artillery type nor a monster type.
			get { return Owner.Type != UnitType.Artillery && !Owner.Type.IsMonsterUnitType(); }
		}

		public event Action<bool> ArtilleryModeSet;

		public Vector3 GetCrosshairViewArea() {
			return Crosshair.transform.position;
		}

		protected override void Awake() {
			base.Awake();

			Owner.Abilities.AbilityRegisteredHandler(OnAbilityRegistered);
		}

		// kind of a hack, but works
		protected virtual void OnAbilityRegistered(BaseAbility ability, int abilityIndex) {
			// Abilities with no IArtilleryWeapon in their children are ignored. A second artillery
			// ability, or one without a crosshair, has its whole game object destroyed, so only
			// the first valid one is kept.
			IArtilleryWeapon artilleryAbilityCheck = ability.GetComponentInChildren<IArtilleryWeapon>();
			if (artilleryAbilityCheck == null) {
				return;
			}

			if (Crosshair != null) {
				Destroy(ability.gameObject);
				Debug.LogError("More than 1 artillery abilities on same unit!");
				return;
			}

			if (artilleryAbilityCheck.ArtilleryCrosshair == null) {
				Destroy(ability.gameObject);
				Debug.LogError("Artillery ability has no crosshair!");
				return;
			}

			Crosshair = artilleryAbilityCheck.ArtilleryCrosshair;
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			// Drops all subscribers so none of them outlive the unit.
			ArtilleryModeSet = null;

			if (Crosshair != null) {
				Destroy(Crosshair.gameObject);
			}
		}

		public override void OnNetworkDestroy() {
			base.OnNetworkDestroy();

			if (Crosshair != null) {
				Destroy(Crosshair.gameObject);
			}
		}

		public bool TryHandleArtilleryModeInputRotation(PlayerInputCommandInput input) {
			// Returning false lets the caller run its normal rotation.
			if (IsArtilleryMode == false) {
				return false;
			}

			// Skipping a zero target, or one at the unit's own position, avoids normalizing a zero
			// vector.
			if (input.Target != Vector2.zero && input.TargetAsVector3 != transform.position) {
				transform.forward = (input.TargetAsVector3 - transform.position).normalized;
			}

			return true;
		}

		public bool TryHandleArtilleyModeMove(PlayerInputCommandInput input) {
			if (IsArtilleryMode == false) {
				return false;
			}

			// Returns true even without a crosshair, so the unit still does not walk while in
			// artillery mode.
			if (!Crosshair) {
				return true;
			}

			// The controlling side moves the crosshair and writes its position into input.Target.
			// Other sides place the crosshair from that target instead.
			if (Owner.HasControl) {
				Crosshair.Move(input);
				input.Target = Crosshair.transform.position.ToVector2();
			}
			else if (input.Target != Vector2.zero) {
				Crosshair.transform.position = input.Target.AsVector3();
			}

			return true;
		}

		/// <summary>
		/// This only matters for artillery mode players.
		/// Simply puts the unit into right mode so that it can work properly
		/// </summary>
		public virtual void SetArtilleryMode(bool isArtilleryMode) {
			if (Owner.Type == UnitType.Artillery) {
				// Artillery-type units can never leave the mode.
				isArtilleryMode = true;
			}

			// Only act when the value actually changes
			if (IsArtilleryMode == isArtilleryMode) {
				return;
			}

			// Hack to get artillery ability to work for artillery controller
			ArtilleryProjectileWeapon artilleryAbility = Owner.Abilities.GetAbility<ArtilleryProjectileWeapon>(true);

			if (Owner.HasControl) {
				Crosshair.SetActive(Owner, isArtilleryMode, artilleryAbility);

				if (ShouldArtilleryModeMoveToClosestMonster && isArtilleryMode) {
					Crosshair.MoveToClosestMonster();
				}
			}

			// Need to switch the position back to center when leaving when needed
			if (isClient && Owner.IsMine && isArtilleryMode == false) {
				Owner.CameraController.CameraFollowTarget.localPosition = Vector3.zero;
			}

			// Send out event about changing the state
			ArtilleryModeSet.SafeInvoke(isArtilleryMode, true);

			IsArtilleryMode = isArtilleryMode;
		}
	}
}
