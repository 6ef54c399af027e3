/*
 * Fires an artillery nuke from a jet that turns around before it flies on. TryActivate places the
 * crosshair straight ahead at maximum range before the base activation runs. On first firing,
 * FireWeapon hands control from the aircraft movement controller to the nuke animation and speeds
 * that animation up to match the turn. Then the server or owner flips the jet's facing and freezes
 * its speed and ability input for the rotation time. InternalTick ends the flip animation at the
 * rotation time and re-enables the movement controller a short delay later.
 */
using CobraNewtonsoft.Json;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	[Skip, JsonObject(MemberSerialization.OptIn)]
	public class JetNukeAbility : ArtilleryProjectileWeapon
	{
		[Tooltip("How long it takes for the jet to turn around 180 degrees"), Range(0.2f, 3), JsonProperty, SerializeField]
		private float _rotationTime = 1f;

		[Tooltip("Turn movement controller back on after delay"), Range(0.1f, 3), SerializeField]
		private float _turnOnMovementControllerAfter = 0.3f;

		[Header("Dynamic Animation Duration Control"), Tooltip("Target sample rate of animation clip"), Range(1, 200),
		 SerializeField]
		private int _targetClipSampleRate = 60;

		[Tooltip("Amount of frames in Jet_Nuke_Loop animation"), Range(1, 200), SerializeField]
		private int _jetLoopAnimationFramesAmount = 60;

		private float _jetLoopClipDuration;

		protected override void Awake()
		{
			base.Awake();
			// Length of the loop clip in seconds. Example: 60 frames at 60 samples per second
			// gives 1 s.
			_jetLoopClipDuration = (float)_jetLoopAnimationFramesAmount / _targetClipSampleRate;
		}

		public override bool TryActivate(bool isFirstExecution, PlayerInputCommandInput input = null)
		{
			// The crosshair must be placed before base activation, which fires at it.
			ArtilleryCrosshair.transform.position = CalculateTargetPosition();
			var success = base.TryActivate(isFirstExecution, input);
			return success;
		}

		private Vector3 CalculateTargetPosition()
		{
			var position = OwningBaseUnit.transform.position + (OwningBaseUnit.transform.forward * MaxDistance);
			// Flattens the target to ground height.
			position.y = 0f;
			return position;
		}

		#region Weapon Methods

		/// <summary>
		/// the first time we fire we activate the jet, then with a timer we start flying after the rotation.
		/// </summary>
		/// <param name="isFirstExecution"></param>
		/// <param name="input"></param>
		protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
		{
			base.FireWeapon(isFirstExecution, input);
			if (isFirstExecution)
			{
				// The aircraft controller is turned off so it does not fight the flip animation;
				// EnableJetMovementControllerAndCalculator turns it back on.
				OwningBaseUnit.VisualController.BaseUnitModel.AircraftMovementController.SetActive(false);
				OwningBaseUnit.VisualController.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.IsNukeFlipOver, false);
				OwningBaseUnit.VisualController.ModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.TacticalNuke);
				// Speeds the animator so the loop clip fits the rotation time. Example: a 1 s clip
				// and a 0.5 s rotation give speed 2.
				OwningBaseUnit.VisualController.ModelAnimator.speed = _jetLoopClipDuration / _rotationTime;
			}

			// Only the server and the owning client change the unit's transform and modifiers.
			if (!isServer && !isMine)
			{
				return;
			}
			
			OwningBaseUnit.transform.forward = -OwningBaseUnit.transform.forward;
			// A speed multiplier of 0 holds the jet in place for the turn; the input lock stops
			// other abilities during it.
			OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Speed, _rotationTime, 0);
			OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.AbilityInputLock, _rotationTime, 1);
		}

		private void EnableJetMovementControllerAndCalculator()
		{
			OwningBaseUnit.VisualController.BaseUnitModel.MovementCalculator.Setup(OwningBaseUnit.transform.position, 5);
			OwningBaseUnit.VisualController.BaseUnitModel.AircraftMovementController.SetLastForward(OwningBaseUnit.transform.forward);
			OwningBaseUnit.VisualController.BaseUnitModel.AircraftMovementController.SetActive(true);
		}

		protected override void InternalTick(bool isFirstExecution)
		{
			base.InternalTick(isFirstExecution);

			// The flip-over flag is set only on first execution; the controller re-enable below
			// runs on every execution.
			if (isFirstExecution && DidActiveTimeJustPassed(_rotationTime))
			{
				OwningBaseUnit.VisualController.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.IsNukeFlipOver, true);
				OwningBaseUnit.VisualController.ModelAnimator.speed = 1;
			}

			// Example: 1 s of rotation plus a 0.3 s wait re-enables movement at 1.3 s of active
			// time.
			var jetRotationAndAnimationDuration = _rotationTime + _turnOnMovementControllerAfter;
			if (DidActiveTimeJustPassed(jetRotationAndAnimationDuration))
			{
				EnableJetMovementControllerAndCalculator();
			}
		}

		#endregion // Weapon Methods
	}
}
