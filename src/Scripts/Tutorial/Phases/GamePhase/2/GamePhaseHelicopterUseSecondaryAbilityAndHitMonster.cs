/*
 * Tutorial step that has the player use the helicopter's secondary ability on the dummy monster.
 * On entry, zero is passed to the main ability's dynamic damage recalculation, the secondary
 * ability button is enabled with a pointer on it, and the step listens for the first monster unit
 * being damaged. The first damage event stops the pointer and, after a configurable delay,
 * resolves the step.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Utils;
using RSG;

namespace Tutorial.Phases.Game_Phase_2
{
    public class GamePhaseHelicopterUseSecondaryAbilityAndHitMonster : TutorialStepBehaviour
    {
        /// <summary>
        /// The value handed to RecalculateDamage for the player's main ability.
        /// </summary>
        private const float NO_DAMAGE_AMOUNT = 0f;

        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("The amount of time we wait after damaging the monster before resolvin this step")]
        [UnityEngine.Range(0, 5)]
        private float _postDamagingMonsterDelay = 2f;
            
        private BaseUnit _dummyMonster;
        private Promise<StepResult> _promise;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();
            // Both slot indices depend on whether the player's unit type is an army unit type.
            int mainAbilityIndex = AbilityUtil.GetMainAbilityIndex(PlayerControllerClient.Me.Unit.Type.IsArmyUnitType());
            int secondaryAbilityIndex = AbilityUtil.GetSecondaryAbilityIndex(PlayerControllerClient.Me.Unit.Type.IsArmyUnitType());
            
            var mainAbility = PlayerControllerClient.Me.Unit.Abilities.GetAbilityByIndex(mainAbilityIndex) as BaseDamageAbility;
            // The main ability must be a BaseDamageAbility. A missing ability or any other type
            // fails the step and loads the preloader scene before the secondary button is enabled
            // or the monster is looked up.
            if (mainAbility != null)
            {
                mainAbility.DynamicDamageAmount.RecalculateDamage(NO_DAMAGE_AMOUNT);
            }
            else
            {
                _promise.Reject(new Exception("Unable to get player's main ability"));
                Scenes.LoadScene(Types.CobraSceneType.Preloader);
                return _promise;
            }

            ControlManager.instance.SetAbilityButton(secondaryAbilityIndex, true);
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.SecondaryAbilityButton, HandpointerAnimationType.Click);

            // Assumes at least one monster unit exists; indexing an empty collection throws.
            _dummyMonster = UnitManager.MonsterUnits[0];
            _dummyMonster.Damageable.Damaged += OnDummyMonsterDamaged;

            return _promise;
        }

        private void OnDummyMonsterDamaged(Damageable damageable)
        {
            // Detached on the first hit, so only one delayed resolve is scheduled even if damage
            // keeps arriving.
            _dummyMonster.Damageable.Damaged -= OnDummyMonsterDamaged;
            TutorialUiPointers.instance.StopHandpointerAnimation();
            
            WaitFor(_postDamagingMonsterDelay).Done(
                () =>
                {
                    _promise.Resolve(StepResult.Success);
                });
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
            // When entry failed before the monster was looked up, the field may still be null and
            // there is nothing to detach.
            if (_dummyMonster == null || _dummyMonster.Damageable == null)
            {
                return;
            }

            _dummyMonster.Damageable.Damaged -= OnDummyMonsterDamaged;
        }
    }
}
