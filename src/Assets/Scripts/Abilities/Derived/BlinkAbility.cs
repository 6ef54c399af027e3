/*
 * Teleports the owning unit a set distance along its last movement input, or along its facing when
 * there is none, to a collision-free point inside the active game bounds. The move happens in
 * InternalTick once DidActiveTimeJustPassed reports _blinkDelay, on the server and on the owning
 * client. At activation, clients hide the unit and spawn a start effect, then show it again with
 * an end effect after _blinkDelay plus _showUpDelay.
 */
using System.Collections;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	[JsonObject(MemberSerialization.OptIn)]
	[Skip]
	public class BlinkAbility : BaseAbility
	{
		[JsonProperty]
		[SerializeField]
		[Range(5, 30)]
		[Tooltip("How far should the unit teleport to")]
		private float _blinkDistance = 5;

		[Range(0f, 1f)]
		[SerializeField]
		[Tooltip("How much delay should be before we teleport the unit")]
		[JsonProperty]
		private float _blinkDelay = 0.5f;

		[Tooltip("The maximum amount of times we iterate to find a suitable landing position")]
		[JsonProperty]
		[SerializeField]
		[Range(1, 50)]
		private int _maxIterationsToFindSuitableLandingLocation = 6;

		[Tooltip("Show teleported unit in new position after delay")]
		[Range(0.1f, 0.5f)]
		[SerializeField]
		private float _showUpDelay = 0.3f;

		protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
		{
			// WE DO THE BLINK LOGIC INTERNAL TICK ITS SLIGHTLY DELAYED
		}

		protected override void InternalTick(bool isFirstExecution)
		{
			base.InternalTick(isFirstExecution);

			if (!isFirstExecution || !DidActiveTimeJustPassed(_blinkDelay))
			{
				return;
			}

			BlinkLogic();
		}

		private void BlinkFx()
		{
			if (!isClient)
			{
				return;
			}

			StartBlink();
		}

		private void BlinkLogic()
		{
			// Runs on the server and on the client that owns the unit; other clients skip the
			// move.
			if (!isServer && !isMine)
			{
				return;
			}

			var nearestLandingPoint = GetNearestLandingPoint();
			OwningBaseUnit.transform.position = nearestLandingPoint;
		}

		private void StartBlink()
		{
			OwningBaseUnit.SetVisibility(false);
			// The landing point is computed again here, separately from BlinkLogic, only to aim
			// the start effect from the current position toward it.
			var nearestLandingPoint = GetNearestLandingPoint();
			var dir = nearestLandingPoint - OwningBaseUnit.Transform.position;
			var rotation = Quaternion.LookRotation(dir);
			EffectManager.Instance.SpawnNetworkedScaledEffect(EffectType.HumanBlinkStart, OwningBaseUnit.Transform.position, 1, true, rotation);
		}

		private IEnumerator EndBlink(float delay)
		{
			yield return new WaitForSeconds(delay);
			OwningBaseUnit.SetVisibility(true);
			EffectManager.Instance.SpawnNetworkedScaledEffect(EffectType.HumanBlinkEnd, OwningBaseUnit.Transform.position, 1.5f, true);
		}

		private Vector3 GetNearestLandingPoint()
		{
			var currentGameBounds = NetworkedSegmentManager.Instance.ActiveGameBounds;
			var direction = OwningBaseUnit.LastPlayerInput != null && OwningBaseUnit.LastPlayerInput.MovementDirection != Vector3Util.Zero ?
				OwningBaseUnit.LastPlayerInput.MovementDirection :
				OwningBaseUnit.Transform.forward;
			// For example, at (0,0,0) with direction (1,0,0) and distance 5 the suggested point is
			// (5,0,0), which is then clamped into the active bounds by ClosestPoint.
			var suggestedPoint = OwningBaseUnit.Transform.position + (_blinkDistance * direction);
			suggestedPoint = currentGameBounds.ClosestPoint(suggestedPoint);

			// The capsule search uses the CharacterController's height and radius and is capped at
			// _maxIterationsToFindSuitableLandingLocation attempts.
			return PhysicsCastingUtil.FindNearestCollisionFreeCapsuleCast(suggestedPoint, 
				OwningBaseUnit.MovementController.CharacterController.height, 
				OwningBaseUnit.MovementController.CharacterController.radius, 
				_maxIterationsToFindSuitableLandingLocation, 573050880);
		}

		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{
			BlinkFx();
			// EndBlink runs on a shared helper object rather than on this component; with the
			// defaults 0.5 + 0.3, the unit reappears 0.8 s after this call.
			MideRel.Utils.JBMonoHelper.HelperGameObject.StartCoroutine(EndBlink(_blinkDelay + _showUpDelay));
		}
	}
}
