using Analytics.Events.Objects;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Types;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using RSG;
using System;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Lobby_Phase_1
{
  /// <summary>
  /// Chooses the unit and ability that the armory tutorial will upgrade and writes the choice to
  /// TutorialDataManager.UpgradeableAbilityMetadata for the later steps. It then points the hand at
  /// that unit's button. If no upgradeable common ability is found, the promise is rejected. If the
  /// Armory already displays the chosen unit, the step succeeds immediately. Otherwise the unit row
  /// is scrolled to the button and pointed at. Selecting the chosen unit resolves Success, and
  /// leaving the Armory resolves Fail. Hiding the ability row while in the Armory re-scrolls the
  /// row and re-points the hand.
  /// </summary>
  public class LobbyPhaseSelectUpgradeableUnitPointerStep : TutorialStepBehaviour
  {
    private Promise<TutorialStepBehaviour.StepResult> _promise;
    private Assets.Scripts.Lobby.Armory.ArmoryUnitButton _armoryUnitButton;
    private UnitType _upgradeableUnitType;
    /// <summary>
    /// The array order sets the search priority: Soldier is checked before Helicopter.
    /// </summary>
    private readonly UnitType[] _tutorialUnitTypes = new UnitType[] { UnitType.Soldier, UnitType.Helicopter };
    protected override IPromise<TutorialStepBehaviour.StepResult> OnStepEnter()
    {
      _promise = new Promise<TutorialStepBehaviour.StepResult>();
      // The result is stored before the null check, so a failed search leaves the shared metadata
      // null rather than keeping an earlier value.
      MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.UpgradeableAbilityMetadata = GetUpgradeableAbilityInUnitTypes(_tutorialUnitTypes);
      if (MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.UpgradeableAbilityMetadata == null)
      {
        _promise.Reject(new Exception("Unable to find unit with an ugpradeable ability. This should never happen."));
        return _promise;
      }
      _upgradeableUnitType = MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.UpgradeableAbilityMetadata.UnitType;
      // Succeeds without subscribing to anything, since the wanted unit is already on display.
      if (_upgradeableUnitType == MonoSingleton<ArmoryUiManager>.instance.CurrentDisplayedUnitType)
      {
        _promise.Resolve(StepResult.Success);
        return _promise;
      }

      var armoryUnitButton = MonoSingleton<ArmoryUiManager>.instance.ArmoryUnitButtonRow.GetBaseArmoryButton(_upgradeableUnitType);
      _armoryUnitButton = armoryUnitButton as ArmoryUnitButton;

      // TryPointOnUpgradeableUnit returns false only when the cast above produced null. In that
      // case the step fails with no listeners attached.
      if (!TryPointOnUpgradeableUnit())
      {
        Debug.LogErrorFormat("Unable to get ArmoryUnitButton for UnitType: {0}", _upgradeableUnitType);
        _promise.Resolve(StepResult.Fail);
        return _promise;
      }

      MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;
      MonoSingleton<ArmoryUiManager>.instance.SelectedUnitTypeChanged += OnUnitSelected;
      MonoSingleton<ArmoryUiManager>.instance.AbilityButtonRowShown += OnAbilityButtonRowShown;
      return _promise;
    }

    private void OnAbilityButtonRowShown(bool isShown)
    {
      // We don't care about the row being shown, only about it being hidden
      if (isShown || MonoSingleton<MetaTopBarUIManager>.instance.CurrentMetaScreenType != MetaScreenType.Armory)
      {
        return;
      }
      // The pointer is restored onto the unit button after the ability row is hidden inside the
      // Armory. The step itself does not resolve here.
      TryPointOnUpgradeableUnit();
    }

    /// <summary>
    /// Scrolls the unit row to the target button first, then activates the pointer on that button's
    /// RectTransform.
    /// </summary>
    private bool TryPointOnUpgradeableUnit()
    {
      if (_armoryUnitButton == null)
      {
        return false;
      }

      MonoSingleton<ArmoryUiManager>.instance.ArmoryUnitButtonRow.ResetUnitRowPositionToUnitButton(_upgradeableUnitType);
      MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(_armoryUnitButton.RectTransform, HandpointerAnimationType.Click);
      return true;
    }

    /// <summary>
    /// Checks unit types in array order and returns the first one with an upgradeable Common
    /// ability. For example, if Soldier has none and Helicopter has one, Helicopter's ability is
    /// returned. It returns null when neither has one.
    /// </summary>
    private DynamicAbilityMetadata GetUpgradeableAbilityInUnitTypes(UnitType[] unitTypes)
    {
      int unitTypesCount = unitTypes.Length;
      
      for (int i = 0; i < unitTypesCount; ++i) {
        UnitType unitType = _tutorialUnitTypes[i];

        DynamicAbilityMetadata upgradeableAbilityWithRarity = AbilityUtil.GetFirstOrDefaultUpgradeableAbilityWithRarity(unitType, AbilityRarityType.Common);
        if (upgradeableAbilityWithRarity != null)
        {
          return upgradeableAbilityWithRarity;
        }
      }

      return null;
    }


    private void OnChangeInMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
    {
      // ignore current screen event
      if (metaScreenType == MetaScreenType.Armory) return;

      // The pointer is stopped here because OnStepExitFailed in this class does nothing.
      MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
      _promise.Resolve(StepResult.Fail);
    }

    /// <summary>
    /// Selections of any other unit are ignored, so the pointer stays and the step keeps waiting.
    /// </summary>
    private void OnUnitSelected(UnitType unitType, UnitEquippedItems unitEquippedItems)
    {
      if (unitType != _upgradeableUnitType)
      {
        return;
      }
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
      MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
      MonoSingleton<ArmoryUiManager>.instance.SelectedUnitTypeChanged -= OnUnitSelected;
      MonoSingleton<ArmoryUiManager>.instance.AbilityButtonRowShown -= OnAbilityButtonRowShown;
    }
  }
}
