using Analytics.Events.Objects;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI;
using Assets.Scripts.UI.MetaTopBar;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Lobby_Phase_1
{
    /// <summary>
    /// This tutorial lobby step shows a pointer on top of the meta bar button, once the user has completed the first step we can continue to the next tutorial step
    /// </summary>
    public class LobbyPhaseMetaArmoryPointerStep : TutorialStepBehaviour
    {
        /// <summary>
        /// Our main step promise
        /// </summary>
        private Promise<StepResult> _promise;

        /// <summary>
        /// Called when the step is entered
        /// </summary>
        protected override IPromise<StepResult> OnStepEnter()
        {
            // Resolved only when the player switches to the Armory screen; there is no fail path.
            _promise = new Promise<StepResult>();

            //We are no longer allowed to play from this pahse
            MonoSingleton<LobbyUI>.instance.SetPlayButton(false);

            //We need to make sure the pointer will be hidden when we go to the specific meta bar tab
            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;
            //We activate the top bar pointer
            MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.MetaArmoryButton, HandpointerAnimationType.Click);

            return _promise;
        }

        private void OnChangeInMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
        {
            // Any other meta screen is ignored and the step keeps waiting.
            if (metaScreenType != MetaScreenType.Armory)
            {
                return;
            }
            
            // The pointer is stopped in OnStepExitSuccess rather than here.
            _promise.Resolve(StepResult.Success);
        }

        /// <summary>
        /// Called when the step exits with success
        /// </summary>
        protected override void OnStepExitSuccess()
        {
            // Only the pointer is stopped here. The play button disabled on enter stays disabled.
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
        }

        /// <summary>
        /// This method should be used to clear any events listeners from this step behaviour
        /// </summary>
        protected override void ClearEventsListeners()
        {
            // The screen-change handler is the only listener this step adds.
            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
        }
    }
}
