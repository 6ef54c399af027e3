/*
 * Points the tutorial hand at the upgrade button of the ability chosen for the tutorial, then
 * waits for the upgrade popup to open. OnStepEnter reads the ability id from
 * TutorialDataManager.UpgradeableAbilityMetadata, so that metadata must already be set when this
 * step starts. Opening the upgrade popup resolves Success. Leaving the Armory fails the step, and
 * so does switching or hiding the ability button row while the Armory is the current screen.
 * ClearEventsListeners removes the same four subscriptions that OnStepEnter adds.
 */
using Analytics.Events.Objects;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Types;
using Assets.Scripts.UI.MetaTopBar;
using RSG;

namespace Assets.Scripts.Tutorial.Phases.Lobby_Phase_1
{
  public class LobbyPhasePerformUpgradeAbilityPointerStep : TutorialStepBehaviour
  {
    private Promise<TutorialStepBehaviour.StepResult> _promise;

    protected override IPromise<TutorialStepBehaviour.StepResult> OnStepEnter()
    {
      _promise = new Promise<TutorialStepBehaviour.StepResult>();

      AbilityType upgradeableAbilityType = MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.UpgradeableAbilityMetadata.Id;
      // The `as` cast gives null when the row's button for this ability is not an
      // ArmoryAbilityButton. In that case no pointer is shown, but the listeners below are still
      // attached, so the step can still end either way.
      ArmoryAbilityButton armoryAbilityButton = MonoSingleton<ArmoryUiManager>.instance.ArmoryAbilityButtonRow.GetBaseArmoryButton(upgradeableAbilityType) as ArmoryAbilityButton;
      if (armoryAbilityButton != null)
      {
        MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(armoryAbilityButton.UpgradeButtonRectTransform, HandpointerAnimationType.Click);
      }

      MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;
      MonoSingleton<ArmoryUiManager>.instance.AbilityButtonRowShown += OnAbilityButtonRowShown;
      MonoSingleton<ArmoryUiManager>.instance.AbilityButtonRowDisplaySwitched += OnAbilityButtonRowDisplaySwitched;
      UpgradeAbilityPopup.Instance.PopupOpened += OnAbilityUpgradePopupOpened;
      return _promise;
    }

    private void OnAbilityUpgradePopupOpened()
    {
      _promise.Resolve(StepResult.Success);
    }

    /// <summary>
    /// Moving to the Armory itself is ignored. Moving to any other meta screen fails the step.
    /// </summary>
    private void OnChangeInMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
    {
      if (metaScreenType == MetaScreenType.Armory)
      {
        return;
      }
      _promise.Resolve(StepResult.Fail);
    }

    /// <summary>
    /// The index is not read. Any display switch while the Armory is the current screen counts as
    /// the player wandering off, so the step fails.
    /// </summary>
    private void OnAbilityButtonRowDisplaySwitched(byte index)
    {
      if (MonoSingleton<MetaTopBarUIManager>.instance.CurrentMetaScreenType != MetaScreenType.Armory)
      {
        return;
      }
      _promise.Resolve(StepResult.Fail);
    }

    /// <summary>
    /// Only hiding the row matters, and only while the Armory is current. Showing the row, or
    /// hiding it on another screen, is ignored.
    /// </summary>
    private void OnAbilityButtonRowShown(bool isShown)
    {
      if (isShown || MonoSingleton<MetaTopBarUIManager>.instance.CurrentMetaScreenType != MetaScreenType.Armory)
      {
        return;
      }
      _promise.Resolve(StepResult.Fail);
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
      UpgradeAbilityPopup.Instance.PopupOpened -= OnAbilityUpgradePopupOpened;
      MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
      MonoSingleton<ArmoryUiManager>.instance.AbilityButtonRowShown -= OnAbilityButtonRowShown;
      MonoSingleton<ArmoryUiManager>.instance.AbilityButtonRowDisplaySwitched -= OnAbilityButtonRowDisplaySwitched;
    }
  }
}
