/*
 * Tutorial step that teaches movement. Only the joystick, the main ability button and the fire
 * controls are enabled, and a swipe pointer is shown on the joystick. The step resolves when the
 * promise from ObjectivePointsManager.ActivateNextPoint completes. Player input is watched through
 * the unit's PostInput event: any movement input hides the pointer and records the time.
 * OnStepUpdate then brings the pointer back after the configured idle interval.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_2
{
    public class GamePhaseHelicopterMoveToWaypoint : TutorialStepBehaviour
    {
        [UnityEngine.SerializeField]
        [UnityEngine.Range(0, 5)]
        [UnityEngine.Tooltip("The time to wait before re-showing the pointer in case the user did not move")]
        private float _showPointerWaitTimeInterval = 3f;

        private bool _isPointerShown;
        /// <summary>
        /// Holds the Time.time of the last movement input, not an elapsed duration. It starts at 0,
        /// which does no harm because the pointer is already shown on entry.
        /// </summary>
        private float _timeSinceLastMovementData;
        
        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();

            ControlManager.instance.SetMovementJoystick(true);
            // All ability buttons are turned off first, so the main one enabled next is the only
            // active ability button.
            ControlManager.instance.SetAbilityButtons(false);
            int mainAbilityIndex = AbilityUtil.GetMainAbilityIndex(PlayerControllerClient.Me.Unit.Type.IsArmyUnitType());
            ControlManager.instance.SetAbilityButton(mainAbilityIndex, true);
            ControlManager.instance.SetFireControls(true);

            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.Joystick, HandpointerAnimationType.SwipeLeft);
            _isPointerShown = true;
            PlayerControllerClient.Me.Unit.PostInput += UnitOnPostInput;

            // This completion is the only path that resolves the step's promise; nothing in this
            // class rejects it.
            ObjectivePointsManager.instance.ActivateNextPoint(null, true).Done(() => { promise.Resolve(StepResult.Success); });

            return promise;
        }

        private void UnitOnPostInput(PlayerInputCommandInput input, bool isFirstExecution)
        {
            // Inputs without movement data, such as fire-only input, neither hide the pointer nor
            // reset the idle timer.
            if (!input.HasMovementData)
            {
                return;
            }
            
            _timeSinceLastMovementData = Time.time;
            TryHidePointer();
        }

        private void TryHidePointer()
        {
            if (!_isPointerShown)
            {
                return;
            }
            
            TutorialUiPointers.instance.StopHandpointerAnimation();
            _isPointerShown = false;
        }

        private void TryShowPointer()
        {
            // Example: last movement at 10.0 s with the default 3 s interval keeps the pointer
            // hidden until Time.time reaches 13.0 s.
            if (_isPointerShown || Time.time - _timeSinceLastMovementData < _showPointerWaitTimeInterval)
            {
                return;
            }
            
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.Joystick, HandpointerAnimationType.SwipeLeft);
            _isPointerShown = true;
        }

        protected override void OnStepExitSuccess()
        {
            //Empty
        }

        protected override void OnStepExitFailed()
        {
            //Empty
        }

        protected override void OnStepUpdate()
        {
            TryShowPointer();
        }

        protected override void ClearEventsListeners()
        {
            // Safety checks
            if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null)
            {
                return;
            }
            PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
        }
    }
}
