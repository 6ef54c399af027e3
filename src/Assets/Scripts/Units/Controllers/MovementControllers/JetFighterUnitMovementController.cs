/*
 * Flies a jet unit forward on every tick and turns it toward the input direction at a capped rate,
 * so it never stops. Before turning, it looks at the forward it would have after this tick. Near a
 * map edge it rewrites input.MovementAngle so the turn aims at a point one turn radius inside that
 * edge. Outside the bounds, the base class already points the angle back inward and the edge
 * checks are skipped.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using SRF;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Controllers.MovementControllers {
	[Skip]
	[JsonObject(MemberSerialization.OptIn)]
	public class JetFighterUnitMovementController : BaseUnitMovementController {
		/// <summary>
		/// Margin on the turn radius: 1.2 makes corrections start 20% farther from the edge.
		/// </summary>
		private const float EdgeSafetyBuffer = 1.2f;

		private float _rotationSpeedRadians;
		private float _turnRadius;

		/// <summary>
		/// Edges are checked in this order, and a later edge's correction overwrites an earlier
		/// one's angle.
		/// </summary>
		private readonly MoveDirection[] _edgeDirectionCheckMatrix = {
			MoveDirection.Up,
			MoveDirection.Left,
			MoveDirection.Right,
			MoveDirection.Down
		};

		private void Start() {
			_rotationSpeedRadians = RotationTurnSpeed * Mathf.Deg2Rad;
			// Radius of the circle flown at full turn rate, found as speed divided by angular
			// speed. A speed of 10 and a turn speed of 90°/s give 10 / 1.571 * 1.2 ≈ 7.64. It is
			// computed once here, after Awake has set CalculatedMovementSpeed, so later speed
			// changes do not update it.
			_turnRadius = CalculatedMovementSpeed / _rotationSpeedRadians * EdgeSafetyBuffer;
		}

		protected override void Move(PlayerInputCommandInput input, bool isFirstExecution) {
			// Replaces the base movement entirely, with no movement lock, artillery or
			// forced-velocity handling and no Y flattening. Boosters add to the base factor
			// instead of replacing speed. For example, speed 10, boosters 0.5, speed modifier 1,
			// freeze 0.2 and a step of 0.02 move the unit 10*1.5*1*0.8*0.02 = 0.24 units.
			transform.position += transform.forward * CalculatedMovementSpeed
			                      * (1f + Owner.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.ForwardBoosters))
			                      * Owner.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Speed)
			                      * (1f - Owner.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Freeze))
			                      * Time.fixedDeltaTime;
			
		}

		protected override void HandleInputRotation(PlayerInputCommandInput input, bool isFirstExecution) {
			// Any rotation lock, or a speed modifier at or below zero, leaves both heading and
			// input unchanged.
			if (Owner.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.RotationLock) > 0 ||
			    Owner.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Speed) <= 0) {
				return;
			}

			if (TryControlGameBoundaries(input, isFirstExecution) == false) {
				// The forward after one capped turn step. All four edge checks use this same
				// prediction, made before any correction.
				Vector3 predictedNewForward = Vector3.RotateTowards(transform.forward, input.MovementDirection, _rotationSpeedRadians * Time.fixedDeltaTime, 0);

				Vector2 currentPosition = transform.position.ToVector2();
				Bounds gameBoundsBounds = NetworkedSegmentManager.Instance.ActiveGameBounds;

				for (int i = 0; i < _edgeDirectionCheckMatrix.Length; i++) {
					MoveDirection direction = _edgeDirectionCheckMatrix[i];
					CheckBoundAndCorrect(input, currentPosition, gameBoundsBounds, _turnRadius, predictedNewForward, direction);
				}
			}

			// Rotates at most one step of the turn rate toward input.MovementDirection, read after
			// the checks above may have rewritten input.MovementAngle. A max magnitude delta of 0
			// keeps the vector length unchanged.
			Vector3 evaluatedRotation = Vector3.RotateTowards(transform.forward, input.MovementDirection, _rotationSpeedRadians * Time.fixedDeltaTime, 0);
			transform.forward = evaluatedRotation;
		}

		private static void CheckBoundAndCorrect(PlayerInputCommandInput input, Vector2 position, Bounds gameBounds, float radius, Vector3 predictedNewForward, MoveDirection direction) {
			Vector2 aPos;
			Vector2 bPos;

			// Nice little radial distance check to some percentage. If the direction is close enough, we start checking for intersection points with predicted forward and & the line between box
			switch (direction) {
				case MoveDirection.Left:
					// Position y holds world z, as the comparisons against bounds z show. Each
					// edge is checked only when the unit is within one turn radius of it and the
					// predicted forward faces it.
					if (position.x > gameBounds.min.x + radius || !predictedNewForward.ToVector2().IsFacingDirection(Vector2.left)) {
						return;
					}

					// Two points on the edge line; only the line they define matters.
					aPos = new Vector2(gameBounds.min.x, -1);
					bPos = new Vector2(gameBounds.min.x, 1);

					break;
				case MoveDirection.Up:
					if (position.y < gameBounds.max.z - radius || !predictedNewForward.ToVector2().IsFacingDirection(Vector2.up)) {
						return;
					}

					aPos = new Vector2(-1, gameBounds.max.z);
					bPos = new Vector2(1, gameBounds.max.z);

					break;
				case MoveDirection.Right:
					if (position.x < gameBounds.max.x - radius || !predictedNewForward.ToVector2().IsFacingDirection(Vector2.right)) {
						return;
					}

					aPos = new Vector2(gameBounds.max.x, -1);
					bPos = new Vector2(gameBounds.max.x, 1);

					break;
				case MoveDirection.Down:
					if (position.y > gameBounds.min.z + radius || !predictedNewForward.ToVector2().IsFacingDirection(Vector2.down)) {
						return;
					}

					aPos = new Vector2(-1, gameBounds.min.z);
					bPos = new Vector2(1, gameBounds.min.z);

					break;
				default:
					throw new ArgumentOutOfRangeException("direction", direction, null);
			}

			// Intersection of the predicted heading line with the edge line. A null result leaves
			// the input unchanged.
			Vector2? intersectionPoint = GeometryUtils.GetLineIntersectionPoint(position, position + predictedNewForward.ToVector2(), aPos, bPos);

			if (intersectionPoint == null) {
				return;
			}

			Vector2 intersection = intersectionPoint.Value;
			switch (direction) {
				case MoveDirection.Left:
					// Pulls the hit point one radius inward. With min x 0, radius 7.64 and
					// position (5, 10) heading toward (0, 20), the target becomes (7.64, 20), so
					// the new angle points back into the map.
					intersection.x = gameBounds.min.x + radius;
					break;
				case MoveDirection.Up:
					intersection.y = gameBounds.max.z - radius;
					break;
				case MoveDirection.Right:
					intersection.x = gameBounds.max.x - radius;
					break;
				case MoveDirection.Down:
					intersection.y = gameBounds.min.z + radius;
					break;
				default:
					throw new ArgumentOutOfRangeException("direction", direction, null);
			}

			input.MovementAngle = (intersection - position).normalized.AsVector3().AsShortAngle();
		}
	}
}
