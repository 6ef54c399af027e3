/*
 * Limits the controls to fire plus the main ability button, points a click-and-hold hand pointer
 * at that button and announces the attack message. It then makes the first monster unit damageable
 * and resolves Success once that unit's life ratio falls to half or less. The health handler
 * unsubscribes itself when it resolves. ClearEventsListeners removes it again in case the step
 * ends another way, and skips the removal when the target or its Damageable is missing.
 */
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Game_Phase_1
{
    /// <summary>
    /// Introduces the main abiltiy and the player ahs to damage the monster (not kill it)
    /// </summary>
    public class GamePhaseIntroduceMainAbilityAndDamageMonsterStep : TutorialStepBehaviour
    {
        /// <summary>
        /// Threshold on LifeRatio: a ratio of 0.6 keeps the step running, and 0.5 or below ends it.
        /// </summary>
        private const float DUMMY_TARGET_HEALTH_PERCENTAGE = 0.5f;
        
        [Tooltip("The message displayed to inform the player to attack the monster")]
        [SerializeField, TextArea] private string _attackTheMonsterMessage = "ATTACK THE \nMONSTER!";

        private Promise<StepResult> _promise;
        private BaseUnit _dummyTarget;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            int mainAbilityIndex =
                AbilityUtil.GetMainAbilityIndex(PlayerControllerClient.Me.Unit.Type.IsArmyUnitType());
            // All ability buttons are disabled first, so only the main one is enabled by the call
            // after next.
            MonoSingleton<ControlManager>.instance.SetAbilityButtons(false);
            MonoSingleton<ControlManager>.instance.SetFireControls(true);
            MonoSingleton<ControlManager>.instance.SetAbilityButton(mainAbilityIndex, true);
            MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.MainAbilityButton,
                HandpointerAnimationType.ClickAndHold);
            
            // Takes the first monster unit as the dummy and turns off the invulnerability that the
            // spawn step switched on, so the player's attacks lower its health.
            _dummyTarget = Assets.Scripts.Managers.UnitManager.MonsterUnits[0];
            _dummyTarget.Damageable.SetInvulnerability(false);
            _dummyTarget.Damageable.HealthChanged += OnMonsterDummyHealthChanged;
            
            MonoSingleton<GameUIManager>.instance.InGameAnnouncement.TryPlayMessage(_attackTheMonsterMessage);
            return _promise;
        }

        private void OnMonsterDummyHealthChanged(Damageable damageable, float f)
        {
            if (damageable.LifeRatio > DUMMY_TARGET_HEALTH_PERCENTAGE)
            {
                return;
            }

            damageable.HealthChanged -= OnMonsterDummyHealthChanged;
            _promise.Resolve(StepResult.Success);
        }

        protected override void OnStepExitSuccess()
        {
            MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            if (_dummyTarget == null
                || _dummyTarget.Damageable == null)
            {
                return;
            }

            _dummyTarget.Damageable.HealthChanged -= OnMonsterDummyHealthChanged;
        }
    }
}
