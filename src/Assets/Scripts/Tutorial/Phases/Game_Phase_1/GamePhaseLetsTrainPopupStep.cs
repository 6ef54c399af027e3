/*
 * Shows a narrator popup announcing the training exercises, waits for a touch, closes the popup
 * and resolves the step with Success; it has no exit or update behaviour and registers no
 * listeners.
 */
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using RSG;

namespace Assets.Scripts.Tutorial.Phases.Game_Phase_1
{
    public class GamePhaseLetsTrainPopupStep : TutorialStepBehaviour
    {
        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();

            // The close runs only after WaitForTouch resolves, and the step promise resolves only
            // after the close call.
            ShowNarratorPopupPromise().Then(WaitForTouch).Then(() => MonoSingleton<TutorialPopups>.instance.CloseNarratorPopup())
                .Done(() => promise.Resolve(StepResult.Success));

            return promise;
        }

        private IPromise ShowNarratorPopupPromise()
        {
            return MonoSingleton<TutorialPopups>.instance.ShowNarratorPopup(new NarratorPopupRequest
            {
                IsBackgroundBlockerClickable = true,
                ShowBackgroundBlocker = true,
                PopupText = "Let's complete some training exercises first!"
            });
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
