/*
 * Tutorial step that asks the player for a name. It goes straight to success when a name is
 * already known, either from the local player state or from the login response. Otherwise it shows
 * the set-name popup and resolves successfully when the name canvas raises NameSet; it has no exit
 * or update work.
 */
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI;
using RSG;

namespace Tutorial.Phases.Lobby_Phase_2
{
    public class LobbyPhaseSetName : TutorialStepBehaviour
    {
        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();
            // We can't do this step if we already have a name
            if (!string.IsNullOrEmpty(PlayerMetaStateClientManager.PlayerName) ||
                !string.IsNullOrEmpty(MetaServerWrapper.LoginResponse.Name))
            {
                promise.Resolve(StepResult.Success);
                return promise;
            }

            MonoSingleton<LobbyUiManager>.instance.DisplaySetNamePopup();
            // This event is the only way the step completes, since there is no failure path, so
            // the returned promise stays pending until a name is set.
            MonoSingleton<LobbyUiManager>.instance.EnterNameCanvas.NameSet += () =>
                                                                              {
                                                                                  promise.Resolve(StepResult.Success);
                                                                              };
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
