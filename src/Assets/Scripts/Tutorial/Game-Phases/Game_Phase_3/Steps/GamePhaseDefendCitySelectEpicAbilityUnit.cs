/*
 * Guides the player to bring up, in the armory, the unit type that owns the tutorial's available
 * epic ability. The step resolves Success as soon as the selected unit type changes to that
 * target. It also succeeds immediately when the target is already displayed or no matching unit
 * button exists. While the ability button row is open, the pointer sits on the side tab instead of
 * the unit button. Closing the row re-runs the same pointer check used on entry. Both armory
 * events are subscribed on entry and removed together in ClearEventsListeners.
 */
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Units;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCitySelectEpicAbilityUnit : TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;
        private ArmoryUnitButton _armoryUnitButton;
        private UnitType _targetUnitType;
        
        #region Event Handlers
        
        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();
            MonoSingleton<ArmoryUiManager>.instance.SelectedUnitTypeChanged += OnSelectedUnitTypeChanged;
            MonoSingleton<ArmoryUiManager>.instance.AbilityButtonRowShown += OnAbilityButtonRowShown;
            _targetUnitType = MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.AvailableEpicAbilityMetadata.UnitType;
            // The `as` cast gives null when the row's button for this type is not an
            // ArmoryUnitButton, and TryActivatePointerOnEpicAbilityUnit then treats the step as
            // done.
            _armoryUnitButton = MonoSingleton<ArmoryUiManager>.instance.ArmoryUnitButtonRow.GetBaseArmoryButton(_targetUnitType) as ArmoryUnitButton;

            TryActivatePointerOnEpicAbilityUnit();
            
            return _promise;
        }

        /// <summary>
        /// Shared by step entry and by the row-hidden case, so both paths either show the pointer
        /// or finish the step.
        /// </summary>
        private void TryActivatePointerOnEpicAbilityUnit()
        {
            // A pointer is shown only when a unit button exists and a different unit type is on
            // display. Otherwise the step succeeds without a pointer.
            if (_armoryUnitButton != null && _targetUnitType != MonoSingleton<ArmoryUiManager>.instance.CurrentDisplayedUnitType)
            {
                MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(_armoryUnitButton.RectTransform, HandpointerAnimationType.Click);
            }
            else
            {
                _promise.Resolve(StepResult.Success);
            }
        }

        private void OnAbilityButtonRowShown(bool isShown)
        {
            // With the row hidden, the unit buttons are the target again, so the entry check is
            // repeated, and it can resolve the step.
            if (!isShown)
            {
                TryActivatePointerOnEpicAbilityUnit();
            }
            else
            { //  keep the arrow on the select unit side tab button
                // If the target is already on display while the row is open, the pointer is left
                // as it is.
                if (_targetUnitType != MonoSingleton<ArmoryUiManager>.instance.CurrentDisplayedUnitType)
                {
                    MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(MonoSingleton<ArmoryUiManager>.instance.SideTabRectTransform, HandpointerAnimationType.Click);
                }
            }
        }

        private void OnSelectedUnitTypeChanged(UnitType type, UnitEquippedItems unitEquippedItems)
        {
            // Selections of other unit types are ignored, and the step keeps waiting.
            if (type != _targetUnitType) return;
            _promise.Resolve(StepResult.Success);
        }
        
        protected override void OnStepExitSuccess()
        {
            // nothing to do
        }

        protected override void OnStepExitFailed()
        {
            // nothing to do
        }

        protected override void OnStepUpdate()
        {
            // nothing to do
        }

        protected override void ClearEventsListeners()
        {
            // When the armory singleton is gone there is nothing left to unsubscribe from.
            if (MonoSingleton<ArmoryUiManager>.instance == null)
                return;

            MonoSingleton<ArmoryUiManager>.instance.SelectedUnitTypeChanged -= OnSelectedUnitTypeChanged;
            MonoSingleton<ArmoryUiManager>.instance.AbilityButtonRowShown -= OnAbilityButtonRowShown;
        }
        #endregion
    }
}
