/*
 * Tutorial step that spawns a hidden dummy monster and then guides the player to pick the
 * helicopter in the armory. On entry the monster is spawned and configured, and the server-side
 * selection controller is asked to show unit selection to the client. The step then subscribes to
 * armory visibility, displayed-unit and selection events. While the armory is visible, the hand
 * pointer and the select button track the displayed unit. If another unit is displayed, the
 * helicopter's button is highlighted and the select button is disabled; if the helicopter is
 * displayed, the select button is enabled and pointed at. Selecting a unit resolves the step once
 * the camera's cinematic state completes.
 */
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_2
{
    public class GamePhaseHelicopterPromptUnitSelectionAndSelectHelicopter : TutorialStepBehaviour
    {
        private const UnitType SELECTABLE_UNIT = UnitType.Helicopter;

        [UnityEngine.Tooltip("The amount of health the dummy monster should have")]
        [UnityEngine.Range(50f, 150f)]
        [UnityEngine.SerializeField]
        private float _monsterHealth = 100f;

        [UnityEngine.Range(1f, 3f)]
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("Dummy monster base movement multiplier")]
        private float _monsterMovementMultiplier = 2f;

        private Promise<StepResult> _promise;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            // The monster is spawned and hidden before the selection UI is requested.
            SpawnDummyMonster();
            ShowUnitSelection();

            return _promise;
        }

        private void ShowUnitSelection()
        {
            PlayerControllerClient.Me.ServerController.UnitSelectionControllerServer.TryShowUnitSelectionToClient();
            // VisibilityChanged is a static event on ArmoryUiManager, while the other two belong
            // to its instance; ClearEventsListeners detaches all three.
            ArmoryUiManager.VisibilityChanged += OnArmoryVisibilityChanged;
            ArmoryUiManager.instance.SelectedUnitTypeChanged += OnSelectedUnitChanged;
            ArmoryUiManager.instance.UnitSelected += OnUnitSelected;
        }

        private void SpawnDummyMonster()
        {
            const UnitType unitType = UnitType.DummyMonster;
            var dummyMonster = TutorialUtil.SpawnDummyUnit(unitType);
            dummyMonster.MovementController.OverrideBaseMovementSpeedMultiplier(_monsterMovementMultiplier);
            dummyMonster.Damageable.InitDynamicLife(UnitMetaType.Army, _monsterHealth);
            dummyMonster.SetVisibility(false);
        }

        private void OnArmoryVisibilityChanged(bool isVisible)
        {
            // Only the armory opening is handled; closing it changes nothing here.
            if (!isVisible)
            {
                return;
            }

            ArmoryUiManager.instance.SetAbilityDisplayButtonsVisibility(false);
            
            var selectedType = ArmoryUiManager.instance.CurrentDisplayedUnitType;
            // CurrentDisplayedUnitType is nullable, and a null value takes the else branch, which
            // highlights the helicopter button.
            if (selectedType == SELECTABLE_UNIT && selectedType.HasValue)
            {
                ActivatePointerOnSelectButton();
            }
            else
            {
                ActivatePointerOnUnit(SELECTABLE_UNIT);
            }
        }

        private void ActivatePointerOnUnit(UnitType unitType)
        {
            ArmoryUiManager.instance.SetSelectButtonInteractability(false);
            var buttonToHighlight = ArmoryUiManager.instance.ArmoryUnitButtonRow.GetBaseArmoryButton(unitType) as ArmoryUnitButton;
            // The "as" cast yields null both when no button exists and when it is not an
            // ArmoryUnitButton. Either case rejects the step and loads the preloader scene.
            if (buttonToHighlight == null)
            {
                string message = $"No unit button for UnitType: {unitType}";
                _promise.Reject(new System.Exception(message));
                Scenes.LoadScene(Types.CobraSceneType.Preloader);
                return;
            }

            TutorialUiPointers.instance.ActivateUiPointer(buttonToHighlight.RectTransform, HandpointerAnimationType.Click);
        }

        private void ActivatePointerOnSelectButton()
        {
            ArmoryUiManager.instance.SetSelectButtonInteractability(true);
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.ArmorySelectButton, HandpointerAnimationType.Click);
        }

        private void OnSelectedUnitChanged(UnitType unitType, UnitEquippedItems equippedItems)
        {
            // Changes made while the armory is hidden are ignored, because
            // OnArmoryVisibilityChanged re-evaluates the displayed unit when the armory opens.
            if (!ArmoryUiManager.instance.IsVisible)
            {
                return;
            }
            
            if (unitType != SELECTABLE_UNIT)
            {
                ActivatePointerOnUnit(SELECTABLE_UNIT);
            }
            else
            {
                ActivatePointerOnSelectButton();
            }
        }

        private void OnUnitSelected(UnitType unitType, UnitEquippedItems unitEquippedItems)
        {
            // The selected unitType is not checked here; within this step, the select button is
            // made interactable only while the helicopter is displayed.
            CameraManager.instance.WaitForCinematicStateToComplete().Done(() => { _promise.Resolve(StepResult.Success); });
        }

        protected override void OnStepExitSuccess()
        {
            //Empty
        }

        protected override void OnStepExitFailed()
        {
            //Empty
        }

        protected override void OnStepUpdate()
        {
            //Empty
        }

        protected override void ClearEventsListeners()
        {
            ArmoryUiManager.VisibilityChanged -= OnArmoryVisibilityChanged;
            ArmoryUiManager.instance.SelectedUnitTypeChanged -= OnSelectedUnitChanged;
            ArmoryUiManager.instance.UnitSelected -= OnUnitSelected;
        }
    }
}
