using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_4
{
    /// <summary>
    /// This game tutorial moves our current user player forward and act as if its inside an auto anavigtion phase. The camera as well as the behaviour of the game
    /// Assumes we are no longer on aothran fase and the monster player can actually move forward
    /// This step will complete once we have reached the next weapon point.
    /// If needed we can show an indicator where the current weapon point would be in order to demonatrete it
    /// </summary>
    public class GamePhasePlayMonsterReachWaypoint : TutorialStepBehaviour
    {
        #region Inspector
        
        [Tooltip("Determines whether we should show a tutorial indiactor where the objective point indiactor would appear")] 
        [SerializeField] 
        private bool _shouldShowTutorialIndicator;
        [Tooltip("The time to wait before re-showing the pointer in case the user did not move")]
        [SerializeField] 
        private float _showPointerWaitTimeInterval = 1.5f;
        [Tooltip("The tutorial world indicator size (if we should craete one)")]
        [SerializeField] 
        private float _tutorialIndicatorSize = 0.7f;

        #endregion

        #region Members

        /// <summary>
        /// Are we currently showing the pointer?
        /// </summary>
        private bool _isPointerShown;

        /// <summary>
        /// Last time we had input move data
        /// </summary>
        private float _timeSinceLastMovementData;
            
        #endregion
        /// <summary>
        /// Called when the step is entered
        /// </summary>
        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();

            //If for some reason we did pass the objective point we complete right away
            if (DidMonsterPlayerPassObjectivePoint())
            {
                // Returns before PostInput is subscribed. Removing that handler later in
                // ClearEventsListeners is then a no-op for a C# event.
                promise.Resolve(StepResult.Success);
                return promise;
            }
            
            //We subscribe to player move data, if we detect he attempted to move by swiping we need to hide the joystick on screen tutorial pointer
            PlayerControllerClient.Me.Unit.PostInput += UnitOnPostInput;
            
            
            //We activate the next objective point behaviour, with indicator if need be
            MonoSingleton<ObjectivePointsManager>.instance.ActivateNextPoint(null, !_shouldShowTutorialIndicator)
                .Done(() => promise.Resolve(StepResult.Success));

            return promise;
        }

        /// <summary>
        /// Did our monster player pass our objective point
        /// </summary>
        /// <returns></returns>
        private bool DidMonsterPlayerPassObjectivePoint()
        {
            Vector3 position = PlayerControllerClient.Me.Unit.transform.position;
            float monsterPlayerXAxis = position.x;
            // Read before ActivateNextPoint runs, so the comparison is against the point about to
            // be activated.
            float objectivePointXAxis = MonoSingleton<ObjectivePointsManager>.instance.GetNextPoint().transform.position.x;
            // Progress is measured along x only. A player at x 12 has passed a point at x 10,
            // while equal x counts as not passed.
            return monsterPlayerXAxis > objectivePointXAxis;
        }

        /// <summary>
        /// Called when the step exits with success
        /// </summary>
        protected override void OnStepExitSuccess()
        {
            MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
        }

        /// <summary>
        /// Called when the step exits with fail
        /// </summary>
        protected override void OnStepExitFailed()
        {
        }

        /// <summary>
        /// Called every frame while this step is being executed
        /// </summary>
        protected override void OnStepUpdate()
        {
            // Gets the last movement time, which starts at 0 and is updated only by
            // UnitOnPostInput, plus the interval (1.5 s by default).
            TutorialUtil.TryShowPointer(HandpointerPositionType.Joystick, HandpointerAnimationType.SwipeRight, _timeSinceLastMovementData, _showPointerWaitTimeInterval);
        }

        /// <summary>
        /// This method should be used to clear any events listeners from this step behaviour
        /// </summary>
        protected override void ClearEventsListeners()
        {
            // Returns if the player or its unit is gone when listeners are cleared.
            if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null)
            {
                return;
            }
            
            PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
        }
        /// <summary>
        /// Called when our player unit has posted input to the server - we use this to detect move data
        /// </summary>
        /// <param name="input"></param>
        /// <param name="isFirstExecution"></param>
        private void UnitOnPostInput(PlayerInputCommandInput input, bool isFirstExecution)
        {
            // Inputs without movement leave the timer and the pointer as they are.
            if (!input.HasMovementData)
            {
                return;
            }
            
            _timeSinceLastMovementData = Time.time;
            TutorialUtil.TryHidePointer();
        }
    }
}
