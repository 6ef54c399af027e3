using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Utils;
using System;
using UnityEngine;
using RSG;

namespace Assets.Scripts.Tutorial.Phases.Lobby_Phase_1
{
  /// <summary>
  /// Guides the player through the chest unlock screen and succeeds when that screen starts
  /// closing. On success it stops the pointer and starts the lobby flow. Setup is deferred until
  /// the GameTutorial scene is loaded additively. If ChestUnlockUi is then missing, the step fails.
  /// The opening and opened states arm a timer instead of showing the pointer directly.
  /// OnStepUpdate polls that timer each frame and shows the card pointer once
  /// DELAY_TO_SHOW_UI_POINTER seconds have passed.
  /// </summary>
  public class LobbyPhaseTutorialChestUnlockingStep : TutorialStepBehaviour
  {
    /// <summary>
    /// A delay in seconds, added to Time.time when the timer is armed.
    /// </summary>
    private const int DELAY_TO_SHOW_UI_POINTER = 2; 

    private Promise<TutorialStepBehaviour.StepResult> _promise;

    /// <summary>
    /// These two fields form the timer: the flag arms it, and the time field holds the moment after
    /// which the pointer may appear.
    /// </summary>
    private bool _shouldShowTutorialUiPointer;
    private float _whenToShowTutorialUiPointer;

    protected override IPromise<TutorialStepBehaviour.StepResult> OnStepEnter()
    {
      _promise = new Promise<TutorialStepBehaviour.StepResult>();

      SceneUtil.EnsureScenesLoadAdditiveBeforeAction(new Action(()=>
      {
        if (MonoSingleton<ChestUnlockUi>.instance == null)
        {
            _promise.Resolve(StepResult.Fail);
            Debug.LogError("ChestUnlockUi.instance is null...");
            return;
        }

        MonoSingleton<ChestUnlockUi>.instance.ScreenStateUpdated += OnChestUnlockScreenStateUpdated;
        _shouldShowTutorialUiPointer = true;
        _whenToShowTutorialUiPointer = Time.time + DELAY_TO_SHOW_UI_POINTER;
      }), SceneType.GameTutorial);

      return _promise;
    }

    private void OnChestUnlockScreenStateUpdated(ChestUnlockUi.ScreenState screenState)
    {
      // Every screen state change hides the pointer first. It only reappears after the delay, once
      // the new state has had time to show.
      MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();

      switch (screenState)
      {
        case ChestUnlockUi.ScreenState.IsOpening:
        case ChestUnlockUi.ScreenState.IsOpened:
          _shouldShowTutorialUiPointer = true;
          _whenToShowTutorialUiPointer = Time.time + DELAY_TO_SHOW_UI_POINTER;
          break;

        case ChestUnlockUi.ScreenState.IsClosing:
          // The promise is cleared after it resolves, so a repeated IsClosing update is ignored
          // instead of resolving twice.
          if (_promise == null) return;

          _promise.Resolve(StepResult.Success);
          _promise = null;
          break;
      }
    }

    protected override void OnStepExitFailed()
    {
    }

    protected override void OnStepExitSuccess()
    {
      MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
      MonoSingleton<TutorialFlowManager>.instance.StartLobbyFlow();
    }

    protected override void OnStepUpdate()
    {
      // The comparison is strict. If the timer is armed at Time.time 10.0, the pointer appears on
      // the first frame after 12.0. The timer is then disarmed, so the pointer is shown once per
      // arming.
      var isTimeToShowTutorialUiPointer = _shouldShowTutorialUiPointer && _whenToShowTutorialUiPointer < Time.time;
      if (isTimeToShowTutorialUiPointer)
      {
        _shouldShowTutorialUiPointer = false;
        _whenToShowTutorialUiPointer = 0f;
        MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.Card, HandpointerAnimationType.Click);
      }
    }

    protected override void ClearEventsListeners()
    {
      // This guard covers the case where ChestUnlockUi never existed, for example on the failure
      // path taken in OnStepEnter.
      if (MonoSingleton<ChestUnlockUi>.instance == null) return;
      MonoSingleton<ChestUnlockUi>.instance.ScreenStateUpdated -= OnChestUnlockScreenStateUpdated;
    }
  }
}
