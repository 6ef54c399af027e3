/*
 * Tutorial step that ends the lobby tutorial by showing the completion popup. It switches the
 * lobby away from its default layout and makes sure the menu popup scene layer is loaded
 * additively. Only then does it subscribe to the popup singleton and show it. Closing the popup
 * resolves the step as a success; there is no failure path.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine.SceneManagement;

namespace Tutorial.Phases.Lobby_Phase_2
{
    public class LobbyPhaseTutorialCompletionPopup: TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            MonoSingleton<LobbyUI>.instance.EnableDefaultLobbyLayout(false);
            
            // The popup singleton is reached only inside this callback, after the menu popup layer
            // has been ensured loaded.
            SceneUtil.EnsureScenesLoadAdditiveBeforeAction(() =>
                                                            {
                                                                MonoSingleton<TutorialCompletionPopup>.instance.TutorialCompletionPopupClosed += OnTutorialCompletionPopupClosed;
                                                                MonoSingleton<TutorialCompletionPopup>.instance.Show();
                                                            },
                                                            (int) SceneLayer.MenuPopup);
            
            return _promise;
        }

        private void OnTutorialCompletionPopupClosed()
        {
            // Unsubscribing right away means a second close cannot resolve the already resolved
            // promise again.
            MonoSingleton<TutorialCompletionPopup>.instance.TutorialCompletionPopupClosed -= OnTutorialCompletionPopupClosed;
            _promise.Resolve(StepResult.Success);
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
            // The popup singleton may be gone if its scene was unloaded, and unsubscribing is
            // skipped in that case.
            if (MonoSingleton<TutorialCompletionPopup>.instance == null)
            {
                return;
            }

            MonoSingleton<TutorialCompletionPopup>.instance.TutorialCompletionPopupClosed -=
                OnTutorialCompletionPopupClosed;
        }
    }
}
