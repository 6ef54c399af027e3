/*
 * Starts the movement tutorial by playing the left go indicator, enabling the movement joystick
 * and showing a swipe hand pointer on it. It then activates the next objective point and resolves
 * Success once that point's promise completes. While the step runs, each input from the local unit
 * that carries movement data records the time and hides the pointer. Each update shows the pointer
 * again once the player has not moved for longer than the configured interval. The input
 * subscription made on enter is removed in ClearEventsListeners.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial.Popups;
using RSG;
using UI;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Game_Phase_1
{
    /// <summary>
    /// Handles introduction of the joystick and the first waypoint
    /// </summary>
    public class GamePhaseIntroduceJoystickAndMoveToWaypointStep : TutorialStepBehaviour
    {
        private bool _isPointerShown = false;
        /// <summary>
        /// Holds the Time.time of the last input with movement, not an elapsed duration; its
        /// initial 0 is never read while the pointer is still showing from enter, because
        /// TryShowPointer checks _isPointerShown first.
        /// </summary>
        private float _timeSinceLastMovementData = 0;
        
        [Tooltip("The time to wait before re-showing the pointer in case the user did not move")]
        [SerializeField] private float _showPointerWaitTimeInterval = 3;

        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();

            MonoSingleton<GoIndicatorUI>.instance.Play(AnimatorConsts.AnimatorParameterName.LeftGoIndicator);
            MonoSingleton<ControlManager>.instance.SetMovementJoystick(true);
            MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.Joystick,
                HandpointerAnimationType.SwipeLeft);
            _isPointerShown = true;
            
            PlayerControllerClient.Me.Unit.PostInput += UnitOnPostInput;
            MonoSingleton<ObjectivePointsManager>.instance.ActivateNextPoint()
                .Done(() => promise.Resolve(StepResult.Success));

            return promise;
        }

        private void UnitOnPostInput(PlayerInputCommandInput input, bool isFirstExecution)
        {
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

            MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
            _isPointerShown = false;
        }

        private void TryShowPointer()
        {
            // The comparison is strict: with the default interval of 3 and the last movement at
            // t=10, an update at t=13 keeps the pointer hidden, and one at t=13.1 shows it again.
            if (_isPointerShown || Time.time - _timeSinceLastMovementData <= _showPointerWaitTimeInterval)
            {
                return;
            }

            MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.Joystick,
                HandpointerAnimationType.SwipeLeft);
            _isPointerShown = true;
        }

        protected override void OnStepExitSuccess()
        {
            MonoSingleton<GoIndicatorUI>.instance.Stop();
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
            TryShowPointer();
        }

        protected override void ClearEventsListeners()
        {
            PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
        }
    }
}
