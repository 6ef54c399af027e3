/*
 * Tutorial step that brings the player back to the lobby screen. It succeeds at once if the lobby
 * is already showing. Otherwise it points at the top bar's lobby button and waits for a screen
 * change into the lobby, and the pointer is stopped on success.
 */
using Analytics.Events.Objects;
using Assets.Scripts.Managers;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI;
using Assets.Scripts.UI.MetaTopBar;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Lobby_Phase_2
{
    public class LobbyPhaseReturnToLobbyScreen : TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();
            // An early success skips both the subscription and the pointer, so there is no
            // listener to remove on exit.
            if (MonoSingleton<MetaTopBarUIManager>.instance.CurrentMetaScreenType == MetaScreenType.Lobby)
            {
                _promise.Resolve(StepResult.Success);
                return _promise;
            }
            
            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.MetaLobbyButton, HandpointerAnimationType.Click);
            return _promise;
        }

        private void OnChangeInMetaScreen(MetaScreenType metaScreenType,
                                          TriggeredByData  triggeredByData, 
                                          ScreenNavigationData screenNavigationData)
        {
            // A change to any other screen leaves the step waiting with the pointer still shown.
            if (metaScreenType != MetaScreenType.Lobby)
            {
                return;
            }
            
            _promise.Resolve(StepResult.Success);
        }

        protected override void OnStepExitSuccess()
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            // Unsubscribing is skipped when the top bar singleton is already gone.
            if (MonoSingleton<MetaTopBarUIManager>.instance == null)
            {
                return;
            }
            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
        }
    }
}
