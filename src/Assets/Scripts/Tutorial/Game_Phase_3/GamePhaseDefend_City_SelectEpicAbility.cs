/*
 * Waits for the player to pick the epic ability that the initialize step stored in the
 * TutorialDataManager. If the armory is not in ability selection, the step fails at once without
 * subscribing to anything. Otherwise it listens to three armory events and puts a click hand
 * pointer on that ability's button. A unit type change whose equipped abilities include the
 * ability resolves Success. Switching the ability row display or hiding the row resolves Fail.
 */
using System.Linq;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCitySelectEpicAbility : TutorialStepBehaviour
    {
        private DynamicAbilityMetadata _epicAbility;
        private Promise<StepResult> _promise;
        
        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            if (!ArmoryUiManager.instance.IsAbilitySelection)
            {
                // Returns the already-failed promise, so no listeners are attached and
                // ClearEventsListeners has nothing to remove.
                _promise.Resolve(StepResult.Fail);
                return _promise;
            }

            ArmoryUiManager.instance.AbilityButtonRowShown += OnAbilityButtonRowShown;
            ArmoryUiManager.instance.AbilityButtonRowDisplaySwitched += OnAbilityButtonRowDisplaySwitched;
            ArmoryUiManager.instance.SelectedUnitTypeChanged += OnSelectedUnitTypeChanged;

            // Must be non-null here, since its Id is read next; the initialize step resolves Fail
            // when it found no such ability.
            _epicAbility = TutorialFlowManager.instance.TutorialDataManager.AvailableEpicAbilityMetadata;
            // The pointer appears only if a button exists for that id and is an
            // ArmoryAbilityButton.
            if (ArmoryUiManager.instance.ArmoryAbilityButtonRow.GetBaseArmoryButton(_epicAbility.Id) is ArmoryAbilityButton armoryAbilityButton)
                TutorialUiPointers.instance.ActivateUiPointer(armoryAbilityButton.RectTransform, HandpointerAnimationType.Click);
            
            return _promise;
        }
                
        private void OnSelectedUnitTypeChanged(UnitType unitType, UnitEquippedItems unitEquippedItemsMetadata)
        {
            // A null metadata counts as success. Equipped abilities without the epic id, e.g. two
            // others, leave the step pending.
            if (unitEquippedItemsMetadata != null && !unitEquippedItemsMetadata.Abilities.Contains(_epicAbility.Id)) 
                return;

            _promise.Resolve(StepResult.Success);
        }
        
        private void OnAbilityButtonRowDisplaySwitched(byte slot)
        {
            // Any display switch fails the step, whichever slot it reports.
            _promise.Resolve(StepResult.Fail);
        }

        private void OnAbilityButtonRowShown(bool isVisible)
        {
            // Showing the row is ignored; only hiding it fails the step.
            if (isVisible)
                return;
            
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
            // The armory instance may be gone at teardown, and then there is nothing to
            // unsubscribe.
            if (ArmoryUiManager.instance == null)
                return;

            ArmoryUiManager.instance.AbilityButtonRowShown -= OnAbilityButtonRowShown;
            ArmoryUiManager.instance.AbilityButtonRowDisplaySwitched -= OnAbilityButtonRowDisplaySwitched;
            ArmoryUiManager.instance.SelectedUnitTypeChanged -= OnSelectedUnitTypeChanged;
        }
    }
}
