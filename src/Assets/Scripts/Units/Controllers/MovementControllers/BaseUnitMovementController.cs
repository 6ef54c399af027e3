using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using SRF;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Controllers.MovementControllers {
	/// <summary>
	/// Movement shared by client and server: forced velocity decay, then rotation, then position,
	/// once per tick.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[Skip]
	public class BaseUnitMovementController : BaseUnitController {
		/// <summary>
		/// The turn speed applied to this unit, 0 = immediate (no lerp), any other value will lerp angle
		/// from current to target in defined speed.
		/// The turn speed parameter is a multiplier, meaning that higher the value the faster the lerp towards the target angle
		/// </summary>
		[Tooltip("The turn speed applied to this unit, 0 = immediate (no lerp), any other value will lerp angle from current to target in defined speed.\nThe turn speed parameter is a multiplier, meaning that higher the value the faster the lerp towards the target angle")]
		[JsonProperty]
		[SerializeField]
		[Range(0, 400)]
		private float _rotationTurnSpeed;

		[Tooltip("Speed multiplier of unit by the base speed")]
		[JsonProperty]
		[SerializeField, Range(0f, 30f)]
		private float _baseMovementSpeedMultiplier = 1f;
		
		/// <summary>
		/// Fraction of forced velocity removed each tick. At 0.2, 80% remains after every tick.
		/// </summary>
		[SerializeField, Range(0f, 1f), JsonProperty]
		private float _forcedVelocityFriction = 0.2f;

		[Tooltip("The lowest velocity point where we zero out velocity completely")]
		[SerializeField]
		[Range(0.002f, 1f)]
		[JsonProperty]
		private float _minimumVelocity = 0.8f;

		public float CalculatedMovementSpeed { get; private set; }

		public float RotationTurnSpeed {
			get { return _rotationTurnSpeed; }
		}

		public bool HasTurnSpeed {
			get { return _rotationTurnSpeed > 0; }
		}

		public float ForcedVelocityFriction {
			get { return _forcedVelocityFriction; }
		}

		public float BaseMovementSpeedMultiplier {
			get { return _baseMovementSpeedMultiplier; }
		}

		public CharacterController CharacterController { get; private set; }

		public Vector2 Velocity { get; private set; }

		protected override void Awake() {
			base.Awake();

			CharacterController = GetComponent<CharacterController>();

			Owner.Damageable.Died += (damageable => {
				if (CharacterController != null) {
					Destroy(CharacterController);
				}
			});

			// Speed is computed once here. Changing the multiplier later needs
			// OverrideBaseMovementSpeedMultiplier with recalculation.
			RecalculateMovementSpeed(_baseMovementSpeedMultiplier);
		}

		/// <summary>
		/// A push is scaled by the health state's multiplier only when health state data exists.
		/// Otherwise it is applied raw.
		/// </summary>
		public void PushUnit(Vector2 newVelocity) {
			if (Owner.UnitHealthStateManager != null && Owner.UnitHealthStateManager.CurrentUnitHealthStateData != null) {
				SetForcedVelocity(newVelocity * Owner.UnitHealthStateManager.CurrentUnitHealthStateData.PushForceMultiplier);
			}
			else {
				SetForcedVelocity(newVelocity);
			}
		}

		// Pass 0,0 to velocity to stop flying in the direction (overrides movement completely)
		public void SetForcedVelocity(Vector2 newVelocity) {
			Velocity = newVelocity;
		}

		private void TryHandleAirborneController(PlayerInputCommandInput input, bool isFirstExecution) {
			if (Owner.AirborneHandler == null || Owner.AirborneHandler.IsAirborne == false) {
				return;
			}

			// Adjust movement angle if it's bumping over the edge
			TryControlGameBoundaries(input, isFirstExecution);
		}

		/// <summary>
		/// If the unit is outside the bounds on x and/or z, this points the movement angle back
		/// inward. Outside on both axes gives a diagonal. Returns true only when it changed the
		/// angle.
		/// </summary>
		public bool TryControlGameBoundaries(PlayerInputCommandInput input, bool isFirstExecution) {
			Vector3 currentPosition = transform.position;
			Bounds gameBoundsBounds = NetworkedSegmentManager.Instance.ActiveGameBounds;
			Vector3 direction = Vector3.zero;

			if (currentPosition.x > gameBoundsBounds.max.x) {
				direction += Vector3.left;
			}
			else if (currentPosition.x < gameBoundsBounds.min.x) {
				direction += Vector3.right;
			}

			if (currentPosition.z > gameBoundsBounds.max.z) {
				direction += Vector3.back;
			}
			else if (currentPosition.z < gameBoundsBounds.min.z) {
				direction += Vector3.forward;
			}

			if (direction != Vector3.zero) {
				input.MovementAngle = direction.AsShortAngle();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Passing false leaves CalculatedMovementSpeed stale until the next recalculation.
		/// </summary>
		public void OverrideBaseMovementSpeedMultiplier(float newBaseMovementSpeedMultiplier, bool shouldRecalculateMovementSpeed = true) {
			_baseMovementSpeedMultiplier = newBaseMovementSpeedMultiplier;

			if (shouldRecalculateMovementSpeed == false) {
				return;
			}

			RecalculateMovementSpeed(_baseMovementSpeedMultiplier);
		}

		private void RecalculateMovementSpeed(float newBaseMovementSpeedMultiplier) {
			// Evaluate current starting movement speed
			CalculatedMovementSpeed = DynamicVariableManager.instance.GetCalculatedSpeed(newBaseMovementSpeedMultiplier);
		}

		/// <summary>
		/// Called every frame on client and server to evaluate current movement
		/// </summary>
		public void Tick(PlayerInputCommandInput input, bool isFirstExecution) {
			// Adjust incoming movement angle so that it never goes over game bounds
			TryHandleAirborneController(input, isFirstExecution);

			// Runs before the stun check, so forced velocity still decays while stunned.
			HandleForcedVelocityDecrease(input, isFirstExecution);

			// Do not execute tick if unit is stunned
			if (Owner.StunStateHandler.IsStateActive) {
				return;
			}

			HandleInputRotation(input, isFirstExecution);
			Move(input, isFirstExecution);
		}

		protected virtual void Move(PlayerInputCommandInput input, bool isFirstExecution) {
			// No movement, deat & run out (lost) lock
			if (Owner.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.MovementLock) > 0) {
				return;
			}

			// Artillery handling movement
			if (Owner.ArtilleryController.TryHandleArtilleyModeMove(input)) {
				return;
			}

			MovementLogic(input);

			// Disable Y axis
			Vector3 position = transform.position;
			// Vertical offset from CharacterController.Move or pushes is discarded every tick.
			position.y = 0;
			transform.position = position;
		}

		protected virtual void MovementLogic(PlayerInputCommandInput input) {
			Vector3 force = CalculateMovementForce(input);

			float permanentMovementSpeedModifier = Owner.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Speed);
			float freezeModifier = Owner.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Freeze);

			// A freeze of 1 stops movement. With speed 1 and freeze 0.25, 75% of the force is
			// applied.
			force *= WelrenexNetworkManager.NetworkDeltaTime * permanentMovementSpeedModifier * (1.0f - freezeModifier);

			// No real movement is done, ignore it!
			if (force.magnitude <= 0) {
				return;
			}

			if (CharacterController != null) {
				CharacterController.Move(force);
			}
			else {
				transform.position += force;
			}
		}

		private Vector3 CalculateMovementForce(PlayerInputCommandInput input) {
			// Schedule velocity is used first with highest priority (overrides speed completely)
			Vector2 currentVelocity = Velocity;
			if (currentVelocity.magnitude > 0) {
				return Velocity.AsVector3();
			}
			
			// Forward boosters are second with high priority (overrides speed completely)
			float forwardBoosters = Owner.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.ForwardBoosters);
			if (forwardBoosters > 0) {
				return transform.forward * CalculatedMovementSpeed * forwardBoosters;
			}

			if (Owner.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.MovementInputLock) > 0) {
				return Vector3.zero;
			}

			// With a turn speed the unit moves along its facing while rotation catches up. Without
			// one, it moves straight along the input direction.
			if (HasTurnSpeed && input.HasMovementData) {
				return transform.forward * CalculatedMovementSpeed;
			}

			return input.MovementDirection * CalculatedMovementSpeed;
		}

		protected virtual void HandleForcedVelocityDecrease(PlayerInputCommandInput input, bool isFirstExecution) {
			if (Velocity == Vector2.zero) {
				return;
			}

			// Example with velocity 10, friction 0.2 and minimum 0.8: 8, 6.4, ..., 0.859, then
			// 0.687, which is zeroed on the 12th tick. A friction of 1 clears it in one tick.
			Velocity *= 1 - _forcedVelocityFriction;

			// We have reached minimum, zero out forced movement
			if (Velocity.magnitude <= _minimumVelocity) {
				Velocity = Vector2.zero;
			}
		}

		protected virtual void HandleInputRotation(PlayerInputCommandInput input, bool isFirstExecution) {
			float temporalStatModifierCurrentValue = Owner.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.RotationLock);
			
			// Only a lock value of exactly 1 blocks rotation. Partial values still rotate.
			if (temporalStatModifierCurrentValue.Equals(1f)) {
				return;
			}
			
			if (Owner.ArtilleryController.TryHandleArtilleryModeInputRotation(input)) {
				return;
			}

			Vector3 rotation = transform.eulerAngles;
			if (HasTurnSpeed) {
				rotation.y = GetEvaluatedLerpedAngle(rotation, input);
			}
			else if (input.Rotation != short.MaxValue) {
				rotation.y = input.Rotation;
			}
			else if (input.MovementAngle != short.MaxValue) {
				rotation.y = input.MovementAngle;
			}

			transform.eulerAngles = rotation;
		}

		private float GetEvaluatedLerpedAngle(Vector3 rotation, PlayerInputCommandInput input) {
			if (HasTurnSpeed == false || input.HasMovementData == false) {
				return rotation.y;
			}
			
			// Evaluate difference between current angle and new angle, you cannot simply use a % of speed provided as
			// it would cause slow-down when closing in target, 
			// Have to make speed adjustment work properly for all angles
			float delta = Mathf.DeltaAngle(input.MovementAngle, rotation.y);

			// Cannot divide by zero
			if (delta.ApproxZero()) {
				return rotation.y;
			}

			// Smooth angle
			float factor = Mathf.Abs(_rotationTurnSpeed * Owner.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Speed) * (1.0f - Owner.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Freeze)) * WelrenexNetworkManager.NetworkDeltaTime / delta);

			rotation.y = Mathf.LerpAngle(rotation.y, input.MovementAngle, factor);
			return rotation.y;
		}
	}
}
