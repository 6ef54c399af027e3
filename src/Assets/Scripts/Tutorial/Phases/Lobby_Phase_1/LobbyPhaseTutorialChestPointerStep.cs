using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using RSG;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Lobby_Phase_1
{
  /// <summary>
  /// Points the hand at a tutorial army chest and succeeds when any tutorial chest's popup opens.
  /// The index of the opened chest is written to TutorialDataManager.TargetTutorialChestIndex.
  /// PopupOpened is hooked on every tutorial chest, so opening a chest other than the pointed one
  /// still counts. The target is chosen by priority: first a claimable chest, then one being
  /// unlocked, then the first tutorial chest. While the step is active, leaving the lobby moves the
  /// pointer to the lobby button, and returning re-points at the stored chest. The promise is
  /// rejected when there are no tutorial chests.
  /// </summary>
  public class LobbyPhaseTutorialChestPointerStep : TutorialStepBehaviour
  {
    /// <summary>
    /// This offset is passed with the chest's RectTransform whenever the pointer targets a chest.
    /// The default shifts it by 30 on x and 60 on y.
    /// </summary>
    [SerializeField]
    [Tooltip("The offset for positioning the pointer on the army chest button")]
    private Vector2 _armyChestButtonPointerOffset = new Vector2(30f, 60f);

    private Promise<TutorialStepBehaviour.StepResult> _promise;

    private List<ArmyChestButton> _availableTutorialChests;

    protected override IPromise<TutorialStepBehaviour.StepResult> OnStepEnter()
    {
      _promise = new Promise<TutorialStepBehaviour.StepResult>();

      // The play button is disabled here only when the game tutorial phase is Completed.
      if (TutorialFlowManager.CurrentTutorialGamePhase == GameTutorialPhase.Completed)
      {
        MonoSingleton<Assets.Scripts.UI.LobbyUI>.instance.SetPlayButton(false);
      }

      // The list is kept in a field so ClearEventsListeners unsubscribes from exactly these
      // buttons. The subscriptions happen before the availability check, so they are attached even
      // when the step is then rejected.
      _availableTutorialChests = MonoSingleton<ArmyChestButtonRow>.instance.GetArmyChestButtonsWithChestType(ChestType.Tutorial);
      for (int i = 0; i < _availableTutorialChests.Count; i++)
        _availableTutorialChests[i].PopupOpened += OnPopupOpened;

      ArmyChestButton firstAvailableChest = GetFirstAvailableTutorialChest();
      if (firstAvailableChest == null)
      {
        _promise.Reject(new Exception("No tutorial chest available, unable to continue with step"));
        return _promise;
      }
      // The index refers to the row's Buttons list, and the row indexer uses that same index to
      // fetch the RectTransform for the pointer.
      int targetChestIndex = MonoSingleton<ArmyChestButtonRow>.instance.Buttons.GetIndexOf(firstAvailableChest);
      MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.TargetTutorialChestIndex = targetChestIndex;

      MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;
      MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(
        MonoSingleton<ArmyChestButtonRow>.instance[MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.TargetTutorialChestIndex].RectTransform,
        HandpointerAnimationType.Click,
        _armyChestButtonPointerOffset);

      return _promise;
    }

    /// <summary>
    /// Picks a chest by priority. With chests A (locked), B (being unlocked) and C (claimable), C
    /// is returned. Without C, B is returned. Without either, A is returned. An empty list gives
    /// null. The list is fetched again here rather than reusing the field.
    /// </summary>
    private ArmyChestButton GetFirstAvailableTutorialChest()
    {
      List<ArmyChestButton> tutorialChestButtons = MonoSingleton<ArmyChestButtonRow>.instance.GetArmyChestButtonsWithChestType(ChestType.Tutorial);

      ArmyChestButton chestButton = tutorialChestButtons.FirstOrDefault(chest => chest.IsAvailableForClaim);

      if (chestButton != null)
      {
        return chestButton;
      }
      else
      {
        ArmyChestButton chestWhichBeingUnlocked = tutorialChestButtons.FirstOrDefault(chest => chest.IsBeingUnlocked);
        if (chestWhichBeingUnlocked != null)
        {
          return chestWhichBeingUnlocked;
        }
        else
        {
          return tutorialChestButtons.FirstOrDefault();
        }
      }
    }

    /// <summary>
    /// Any non-lobby screen points at the lobby navigation button. Returning to the lobby re-points
    /// at the chest saved in TargetTutorialChestIndex.
    /// </summary>
    private void OnChangeInMetaScreen(MetaScreenType metaScreenType, global::Analytics.Events.Objects.TriggeredByData triggeredByData, ScreenNavigationData navigationData)
    {
      if (metaScreenType != MetaScreenType.Lobby)
      {
        MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.MetaLobbyButton, HandpointerAnimationType.Click);
      }
      else
      {
        MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(
          MonoSingleton<ArmyChestButtonRow>.instance[MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.TargetTutorialChestIndex].RectTransform,
          HandpointerAnimationType.Click,
          _armyChestButtonPointerOffset);
      }
    }

    /// <summary>
    /// The stored index is overwritten with the chest actually opened, which may differ from the
    /// one pointed at. Later steps therefore see the real chest.
    /// </summary>
    private void OnPopupOpened(ArmyChestButton armyChestButton)
    {
      MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.TargetTutorialChestIndex = MonoSingleton<ArmyChestButtonRow>.instance.Buttons.GetIndexOf(armyChestButton);
      _promise.Resolve(StepResult.Success);
    }

    protected override void OnStepExitSuccess()
    {
      MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
    }

    protected override void OnStepExitFailed()
    {
    }

    protected override void OnStepUpdate()
    {
    }

    protected override void ClearEventsListeners()
    {
      MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;

      for (int i = 0; i < _availableTutorialChests.Count; i++)
        _availableTutorialChests[i].PopupOpened -= OnPopupOpened;
    }
  }
}
