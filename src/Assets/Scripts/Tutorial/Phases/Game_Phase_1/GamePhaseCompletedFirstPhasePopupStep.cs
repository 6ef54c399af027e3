/*
 * Waits a configurable delay after the step starts, then shows a narrator popup congratulating the
 * player on killing the training monster. It then waits for a touch, closes the popup and resolves
 * the step with Success. On a successful exit, the current game phase is marked complete through
 * the flow manager.
 */
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Game_Phase_1
{
    /// <summary>
    /// Shows a popup congratulating the players that they completed the first tutorial phase
    /// </summary>
    public class GamePhaseCompletedFirstPhasePopupStep : TutorialStepBehaviour
    {
        [Tooltip("The amount of time to wait before showing the popup when entering the step")]
        [SerializeField] private float _durationBeforeShowPopup = 2f;

        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();

            // Each stage starts only after the previous promise resolves, so the popup is closed
            // only after the touch, and Done resolves the step promise at the end of the chain.
            WaitFor(_durationBeforeShowPopup).Then(() => ShowNarratorPopupPromise()).Then(WaitForTouch).Then(() => MonoSingleton<TutorialPopups>.instance.CloseNarratorPopup())
                .Done(() => promise.Resolve(StepResult.Success));

            return promise;
        }

        private IPromise ShowNarratorPopupPromise()
        {
            // The monster name is a fixed local value that is interpolated into the message below.
            string monsterName = "Training Monster";

            string message =
                $"Congratulations! You successfully killed the {monsterName} and completed the first tutorial phase!";
            return MonoSingleton<TutorialPopups>.instance.ShowNarratorPopup(new NarratorPopupRequest
            {
                IsBackgroundBlockerClickable = true,
                ShowBackgroundBlocker = true,
                PopupText = message
            });
        }

        protected override void OnStepExitSuccess()
        {
            MonoSingleton<TutorialFlowManager>.instance.CompleteCurrentGamePhase();
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
        }
    }
}
