/*
 * Enables the armory select button, points the hand at it, and resolves Success after the player
 * selects a unit and the camera's cinematic state has completed. When the tutorial holds epic
 * ability metadata, displaying a unit whose equipped abilities lack that ability resolves Fail. On
 * failure the select button is made non-interactable again. On success it is left enabled.
 */
using System.Linq;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCitySelectUnit : TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;
        private AbilityType _targetAbilityType;

        #region Event Handlers
        
        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();
            // Without metadata no unit-type handler is attached, so the step can only end through
            // a unit selection.
            if (MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.AvailableEpicAbilityMetadata != null)
            {
                _targetAbilityType = MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.AvailableEpicAbilityMetadata.Id;
                
                MonoSingleton<ArmoryUiManager>.instance.SelectedUnitTypeChanged += OnSelectedUnitTypeChanged;
            }
            MonoSingleton<ArmoryUiManager>.instance.UnitSelected += OnUnitSelected;
            
            MonoSingleton<ArmoryUiManager>.instance.SetSelectButtonInteractability(true);
            MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.ArmorySelectButton, HandpointerAnimationType.Click);
            
            return _promise;
        }
        
        private void OnSelectedUnitTypeChanged(UnitType unitType, UnitEquippedItems unitEquippedItems)
        {
            // The check is by ability id in the equipped items, not by unit type. Any unit
            // carrying the target ability keeps the step alive.
            if (unitEquippedItems.Abilities.Contains(_targetAbilityType)) return;
            _promise.Resolve(StepResult.Fail);
        }
        
        private void OnUnitSelected(UnitType unitType, UnitEquippedItems unitEquippedItems)
        {
            // Success is delayed until the camera's cinematic promise completes. Which unit was
            // selected does not matter here.
            MonoSingleton<CameraManager>.instance.WaitForCinematicStateToComplete().Done(() =>
            {
                _promise.Resolve(StepResult.Success);
            });
        }

        protected override void OnStepExitSuccess()
        {
            
        }

        protected override void OnStepExitFailed()
        {
            // Reverses the interactability set on entry, and only on the failure path.
            MonoSingleton<ArmoryUiManager>.instance.SetSelectButtonInteractability(false);
        }

        protected override void OnStepUpdate()
        {
            
        }

        protected override void ClearEventsListeners()
        {
            if (MonoSingleton<ArmoryUiManager>.instance == null)
                return;

            MonoSingleton<ArmoryUiManager>.instance.SelectedUnitTypeChanged -= OnSelectedUnitTypeChanged;
            MonoSingleton<ArmoryUiManager>.instance.UnitSelected -= OnUnitSelected;
        }
        #endregion
    }
}
