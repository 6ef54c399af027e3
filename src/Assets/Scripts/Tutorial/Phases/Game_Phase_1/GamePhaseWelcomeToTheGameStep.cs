/*
 * Shows a narrator welcome popup with a clickable background blocker, and resolves the step with
 * Success after the player touches the screen.
 */
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Game_Phase_1
{
    // <Summary>
    // Displays a welcome popup message
    // </Summary>
    public class GamePhaseWelcomeToGamePopupStep : TutorialStepBehaviour
    {
        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();

            // No close call follows the touch in this step, so closing this popup is left to
            // whatever runs next.
            MonoSingleton<TutorialPopups>.instance.ShowNarratorPopup(new NarratorPopupRequest
                {
                    IsBackgroundBlockerClickable = true,
                    ShowBackgroundBlocker = true,
                    PopupText = "Welcome to Monster Blasters"
                }).Then(WaitForTouch)
                .Done(() => promise.Resolve(StepResult.Success));

            return promise;
        }

        protected override void OnStepExitSuccess()
        {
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
