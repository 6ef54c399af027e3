using Assets.Scripts.Tutorial;
using RSG;

namespace Tutorial.Phases.Lobby_Phase_1
{
    /// <summary>
    /// This tutorial lobby step queries - did the user unlock the army chest! Once unlocking the chest the tutorial continues
    /// </summary>
    public class LobbyPhaseIsTutorialChestBeingUnlocked : TutorialStepBehaviour
    {
        /// <summary>
        /// Called when the step is entered
        /// </summary>
        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();
            // IsBeingUnlocked is read once on enter. A chest not yet unlocking fails the step at
            // once, without waiting for the user.
            bool isChestBeingUnlocked = MonoSingleton<ArmyChestButtonRow>.instance[MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.TargetTutorialChestIndex].IsBeingUnlocked;
            promise.Resolve(!isChestBeingUnlocked ? StepResult.Fail : StepResult.Success);
            return promise;
        }

        /// <summary>
        /// Called when the step exits with success
        /// </summary>
        protected override void OnStepExitSuccess()
        {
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
        }

        /// <summary>
        /// This method should be used to clear any events listeners from this step behaviour
        /// </summary>
        protected override void ClearEventsListeners()
        {
        }
    }
}
