using Assets.Scripts.UI.MetaTopBar;
using RSG;

namespace Assets.Scripts.Tutorial.Phases.Lobby_Phase_1
{
  /// <summary>
  /// Succeeds at once if the current meta screen is the Armory, and fails otherwise. It attaches no
  /// listeners and has no update work, so it acts as a branch check in the step sequence.
  /// </summary>
  public class LobbyPhaseShouldRestartArmoryPhaseStep : TutorialStepBehaviour
  {
    protected override IPromise<TutorialStepBehaviour.StepResult> OnStepEnter()
    {
      Promise<TutorialStepBehaviour.StepResult> promise = new Promise<TutorialStepBehaviour.StepResult>();
      // The promise is resolved before it is returned, so the outcome is fixed the moment the step
      // is entered.
      promise.Resolve(MonoSingleton<MetaTopBarUIManager>.instance.CurrentMetaScreenType == MetaScreenType.Armory
                  ? StepResult.Success
                  : StepResult.Fail);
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
