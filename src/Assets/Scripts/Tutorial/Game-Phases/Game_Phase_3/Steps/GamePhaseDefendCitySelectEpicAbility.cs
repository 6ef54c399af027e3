/*
 * Points the hand pointer at the armory ability display that holds the tutorial's available epic
 * ability, and resolves Success once that display's change button is clicked. On entry it reads
 * the epic ability metadata from the tutorial data manager. If the armory is not already showing
 * that ability's unit type, the step fails at once. While it waits, switching the armory to any
 * other unit type resolves Fail. ClearEventsListeners detaches both handlers, and the unit-type
 * handler only while the armory singleton still exists.
 */
using Assets.Scripts.Abilities;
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
    public class GamePhaseDefendCitySelectEpicAbilityDisplay : TutorialStepBehaviour
    {
        #region Fields

        /// <summary>
        /// Returned by OnStepEnter and resolved by whichever outcome comes first: the early check,
        /// a unit-type change or a click.
        /// </summary>
        private Promise<StepResult> _promise;
        private UnitType _targetUnitType;
        private ArmoryAbilityDisplay _targetArmoryAbilityDisplay;

        #endregion

        #region Event Handlers
        
        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();
            DynamicAbilityMetadata availableEpicAbilityMetadata = MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.AvailableEpicAbilityMetadata;
            _targetUnitType = availableEpicAbilityMetadata.UnitType;

            // On this early Fail path nothing has been subscribed yet, so there is nothing for the
            // handlers to react to.
            if (MonoSingleton<ArmoryUiManager>.instance.CurrentDisplayedUnitType != _targetUnitType)
            {
                _promise.Resolve(StepResult.Fail);
                return _promise;
            }
            MonoSingleton<ArmoryUiManager>.instance.SelectedUnitTypeChanged += OnSelectedUnitTypeChanged;
            // Slot 0 picks the main ability display, and any other slot value, for example 1,
            // picks the secondary one.
            _targetArmoryAbilityDisplay = availableEpicAbilityMetadata.Slot == 0 ? MonoSingleton<ArmoryUiManager>.instance.MainAbilityDisplay : MonoSingleton<ArmoryUiManager>.instance.SecondaryAbilityDisplay;
            _targetArmoryAbilityDisplay.ChangeClicked += OnAbilityClickSuccess;
            
            MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(_targetArmoryAbilityDisplay.RectTransform, HandpointerAnimationType.Click);
            
            return _promise;
        }

        private void OnSelectedUnitTypeChanged(UnitType unitType, UnitEquippedItems unitEquippedItems)
        {
            // Re-selecting the target unit type keeps the step waiting.
            if (unitType == _targetUnitType) return;
            _promise.Resolve(StepResult.Fail);
        }

        /// <summary>
        /// The slot argument is ignored, so any change click on the target display counts as
        /// success.
        /// </summary>
        private void OnAbilityClickSuccess(byte slot)
        {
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
            if (MonoSingleton<ArmoryUiManager>.instance != null)
            {
                MonoSingleton<ArmoryUiManager>.instance.SelectedUnitTypeChanged -= OnSelectedUnitTypeChanged;
            }
            if (_targetArmoryAbilityDisplay != null)
            {
                _targetArmoryAbilityDisplay.ChangeClicked -= OnAbilityClickSuccess;
            }
        }
        #endregion
    }
}
