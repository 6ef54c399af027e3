/*
 * Tutorial step that points at the confirm button of the chest-opening popup and waits for the
 * result. It succeeds when the server wrapper reports a chest opened with gems, storing that
 * chest's index, and it fails when the popup closes first. It also watches every tutorial chest
 * button and closes the popup once any of them becomes claimable. Listeners are removed in
 * ClearEventsListeners, and the pointer is stopped on either exit.
 */
using System.Collections.Generic;
using Assets.Scripts.Analytics.Events.Data;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Types;
using RSG;

namespace Assets.Scripts.Tutorial.Phases.Lobby_Phase_1
{
    public class LobbyPhaseUnlockTutorialChestWithGemsPopupStep : TutorialStepBehaviour
    {
        /// <summary>
        /// Returned to the step runner from OnStepEnter and resolved by either the popup-closed
        /// handler or the opened-with-gems handler.
        /// </summary>
        private Promise<StepResult> _promise;
        /// <summary>
        /// Kept so that ClearEventsListeners unsubscribes from the same buttons it subscribed to.
        /// </summary>
        private List<ArmyChestButton> _availableTutorialChests;
        
        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();
            
            _availableTutorialChests = MonoSingleton<ArmyChestButtonRow>.instance.GetArmyChestButtonsWithChestType(ChestType.Tutorial);
            for (var i = 0; i < _availableTutorialChests.Count; i++)
            {
                _availableTutorialChests[i].ButtonStateUpdated += OnButtonStateUpdated;
            }
            
            PopupManager.instance.Closed += OnPopupClosed;
            PopupManager.instance.ClickedConfirm += OnClickedConfirm;

            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.PopupConfirmButton, HandpointerAnimationType.Click);
            
            return _promise;
        }
            
        private void OnPopupClosed(IPopup popup, PopupTerminationType popupTerminationType)
        {
            _promise.Resolve(StepResult.Fail);
        }

        private void OnClickedConfirm(IPopup popup, PopupTerminationType popupTerminationType)
        {
            // The server-result listener is attached only after confirm, so a gem opening reported
            // before the click does not complete the step.
            MetaServerWrapper.OpenedChestWithGems += OnOpenedChestWithGems;
        }
        
        private void OnOpenedChestWithGems(OpenedArmyChestWithGemsData openedArmyChestWithGemsData, OpenChestResponse openChestResponse)
        {
            // Stores the opened chest's index on the tutorial data manager before resolving, so
            // the value is already set when the step exits.
            TutorialFlowManager.instance.TutorialDataManager.TargetTutorialChestIndex = openedArmyChestWithGemsData.Index;
            _promise.Resolve(StepResult.Success);
        }

        private void OnButtonStateUpdated(ArmyChestButton armyChestButton)
        {
            // Only a chest that has become claimable closes the popup; any other state change is
            // ignored.
            if (!armyChestButton.IsAvailableForClaim)
            {
                return;
            }

            PopupManager.instance.Close();
        }

        protected override void OnStepExitSuccess()
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
        }

        protected override void OnStepExitFailed()
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            for (var i = 0; i < _availableTutorialChests.Count; i++)
            {
                _availableTutorialChests[i].ButtonStateUpdated -= OnButtonStateUpdated;
            }
            
            MetaServerWrapper.OpenedChestWithGems -= OnOpenedChestWithGems;
            PopupManager.instance.Closed -= OnPopupClosed;
            PopupManager.instance.ClickedConfirm -= OnClickedConfirm;
        }
    }
}
