/*
 * Tutorial step that points the hand at the battle entry and succeeds when the lobby reports a
 * battle click. The target depends on the current meta screen: the clash button on the lobby
 * screen and the quick-play button elsewhere. The pointer is re-aimed on every screen change. On
 * success the pointer stops and, if the inspector flag is set, the current lobby phase is marked
 * complete.
 */
using Analytics.Events.Objects;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI;
using Assets.Scripts.UI.MetaTopBar;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Lobby_Phase_2
{
    public class LobbyPhaseClickBattle : TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;

        [SerializeField]
        [Tooltip("Should we complete this phase after resolving this step?")]
        private bool _shouldCompletePhase;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            LobbyUI.OnBattleClicked += OnOnBattleClicked;
            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;

            ActivatePointer();

            return _promise;
        }

        /// <summary>
        /// Every screen change re-aims the pointer, whichever screen is entered.
        /// </summary>
        private void OnChangeInMetaScreen(MetaScreenType metaScreenType,
                                          TriggeredByData  triggeredByData,
                                          ScreenNavigationData arg3)
        {
            ActivatePointer();
        }

        private void ActivatePointer()
        {
            bool onLobbyScreen = MonoSingleton<MetaTopBarUIManager>.instance.CurrentMetaScreenType ==
                                 MetaScreenType.Lobby;
            // Uses the default click animation; an unregistered target only logs a warning inside
            // TutorialUiPointers.
            TutorialUiPointers.instance.ActivateUiPointer(onLobbyScreen ?
                                                                         HandpointerPositionType.ClashButton :
                                                                         HandpointerPositionType.QuickPlayButton);
        }

        private void OnOnBattleClicked()
        {
            _promise.Resolve(StepResult.Success);
        }

        protected override void OnStepExitSuccess()
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
            // Lets the same step type be used both mid-phase and as a phase's final step.
            if (_shouldCompletePhase)
            {
                TutorialFlowManager.instance.CompleteCurrentLobbyPhase();
            }
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            LobbyUI.OnBattleClicked -= OnOnBattleClicked;
            // The top bar singleton may already be destroyed during teardown, so it is checked
            // before unsubscribing; the static lobby event needs no such check.
            if (MonoSingleton<MetaTopBarUIManager>.instance != null)
            {
                MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
            }
        }
    }
}
