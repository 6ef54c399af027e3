/*
 * Tutorial step for the ability upgrade popup: it points at the upgrade confirm button and listens
 * to the player state, the upgraded screen and the popup. An ability update marks the current
 * lobby phase complete and sets a flag. When the upgraded screen closes, the step waits up to 5
 * seconds for that flag before succeeding. Closing the upgrade popup while the promise is
 * unresolved fails the step, and on success the lobby tutorial flow is started again.
 */
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Lobby_Phase_1
{
    public class LobbyPhaseUpgradeAbilityPopupStep : Assets.Scripts.Tutorial.TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;
        /// <summary>
        /// Set by OnAbilityUpdated; it links the update event to the screen-closed event, which may
        /// arrive in either order.
        /// </summary>
        private bool _abilityUpdated;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.UpgradePopupConfirmButton, HandpointerAnimationType.Click);

            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated += OnAbilityUpdated;
            UpgradedScreen.instance.ScreenClosed += OnUpgradeScreenClosed;
            UpgradeAbilityPopup.Instance.PopupClosed += OnUpgradeAbilityPopupClosed;

            return _promise;
        }

        private void OnAbilityUpdated(ArmoryItemData armoryItemData)
        {
            // The phase is completed as soon as the update arrives, before the step itself
            // resolves.
            TutorialFlowManager.instance.CompleteCurrentLobbyPhase();
            _abilityUpdated = true;
        }

        private void OnUpgradeScreenClosed()
        {
            // Ignored once the step has resolved, so a later close cannot resolve it again.
            if (_promise.CurState == PromiseState.Resolved)
            {
                return;
            }

            // Succeeds only after the ability update has been seen, polling the flag with a
            // 5-second limit.
            PromiseUtils.WaitForCondition(() => _abilityUpdated, timeout: 5f)
                        .Done(() =>
                              {
                                  _promise.Resolve(StepResult.Success);
                              });
        }

        private void OnUpgradeAbilityPopupClosed()
        {
            if (_promise.CurState == PromiseState.Resolved)
            {
                return;
            }

            // Closing the popup while the step is unresolved counts as failure.
            _promise.Resolve(StepResult.Fail);
        }

        protected override void OnStepExitSuccess()
        {
            // Restarts the lobby flow after success; this follows the phase completion already
            // done in OnAbilityUpdated.
            TutorialFlowManager.instance.StartLobbyFlow();
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            // Each listener source is checked because any of these singletons may be destroyed
            // before the step clears its listeners.
            if (UpgradedScreen.instance != null)
            {
                UpgradedScreen.instance.ScreenClosed -= OnUpgradeScreenClosed;
            }

            if (UpgradeAbilityPopup.Instance != null)
            {
                UpgradeAbilityPopup.Instance.PopupClosed -= OnUpgradeAbilityPopupClosed;
            }

            if (PlayerMetaStateClientManager.ClientInstance != null)
            {
                PlayerMetaStateClientManager.ClientInstance.AbilityUpdated -= OnAbilityUpdated;
            }
        }
    }
}
