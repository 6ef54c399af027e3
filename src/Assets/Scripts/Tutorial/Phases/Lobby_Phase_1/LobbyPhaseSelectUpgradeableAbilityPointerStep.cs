using Analytics.Events.Objects;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Types;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.Units;
using RSG;

namespace Assets.Scripts.Tutorial.Phases.Lobby_Phase_1
{
  /// <summary>
  /// Points at whichever ability display holds the tutorial's upgradeable ability, and succeeds
  /// when that display's change button is clicked. It requires the Armory to already show the unit
  /// type stored in UpgradeableAbilityMetadata; otherwise it fails at once, before it attaches any
  /// listener. Slot 0 maps to the main display and slot 1 to the secondary display. Navigating to a
  /// screen other than Armory or Monstery fails the step, as does selecting a different unit. Both
  /// exit paths stop the hand pointer animation.
  /// </summary>
  public class LobbyPhaseSelectUpgradeableAbilityPointerStep : TutorialStepBehaviour
  {
    private Promise<TutorialStepBehaviour.StepResult> _promise;

    protected override IPromise<TutorialStepBehaviour.StepResult> OnStepEnter()
    {
      _promise = new Promise<TutorialStepBehaviour.StepResult>();

      UnitType upgradeableUnitType = MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.UpgradeableAbilityMetadata.UnitType;
      // This early Fail returns before any handler is attached or any pointer is shown.
      if (MonoSingleton<ArmoryUiManager>.instance.CurrentDisplayedUnitType != upgradeableUnitType)
      {
        _promise.Resolve(StepResult.Fail);
        return _promise;
      }

      byte upgradeableAbilitySlot = MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.UpgradeableAbilityMetadata.Slot;
      // A slot other than 0 or 1 hooks no click handler and shows no pointer. Then only the
      // failure events can end the step.
      if (upgradeableAbilitySlot == 0)
      {
        MonoSingleton<ArmoryUiManager>.instance.MainAbilityDisplay.ChangeClicked += OnAbilityClickSuccess;
        MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(MonoSingleton<ArmoryUiManager>.instance.MainAbilityDisplay.RectTransform, HandpointerAnimationType.Click);
      }
      if (upgradeableAbilitySlot == 1)
      {
        MonoSingleton<ArmoryUiManager>.instance.SecondaryAbilityDisplay.ChangeClicked += OnAbilityClickSuccess;
        MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(MonoSingleton<ArmoryUiManager>.instance.SecondaryAbilityDisplay.RectTransform, HandpointerAnimationType.Click);
      }

      MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnMetaScreenChanged;
      MonoSingleton<ArmoryUiManager>.instance.SelectedUnitTypeChanged += OnUnitSelected;
      return _promise;
    }

    /// <summary>
    /// Armory and Monstery are both tolerated. Every other meta screen fails the step.
    /// </summary>
    private void OnMetaScreenChanged(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
    {
      if (metaScreenType == MetaScreenType.Armory || metaScreenType == MetaScreenType.Monstery)
      {
        return;
      }
      _promise.Resolve(StepResult.Fail);
    }

    /// <summary>
    /// Reselecting the expected unit type is ignored. Any other unit fails the step, because the
    /// pointed display would then show a different unit's ability.
    /// </summary>
    private void OnUnitSelected(UnitType unitType, UnitEquippedItems unitEquippedItems)
    {
      if (MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.UpgradeableAbilityMetadata.UnitType == unitType)
      {
        return;
      }
      _promise.Resolve(StepResult.Fail);
    }

    /// <summary>
    /// The ability index is not checked. Any click on the display hooked in OnStepEnter counts as
    /// success.
    /// </summary>
    private void OnAbilityClickSuccess(byte abilityIndex)
    {
      _promise.Resolve(StepResult.Success);
    }

    protected override void OnStepExitSuccess()
    {
      MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
    }

    protected override void OnStepExitFailed()
    {
      MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
    }

    protected override void OnStepUpdate()
    {
    }

    /// <summary>
    /// The handler is removed from both displays even though only one was hooked. This relies on
    /// removing an unattached handler doing nothing, as it does for field-like C# events.
    /// </summary>
    protected override void ClearEventsListeners()
    {
      MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnMetaScreenChanged;
      MonoSingleton<ArmoryUiManager>.instance.SelectedUnitTypeChanged -= OnUnitSelected;
      MonoSingleton<ArmoryUiManager>.instance.MainAbilityDisplay.ChangeClicked -= OnAbilityClickSuccess;
      MonoSingleton<ArmoryUiManager>.instance.SecondaryAbilityDisplay.ChangeClicked -= OnAbilityClickSuccess;
    }
  }
}
