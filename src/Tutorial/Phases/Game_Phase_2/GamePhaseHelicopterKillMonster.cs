/*
 * Final step of the second game phase. It restores the main ability's damage, points at the main
 * ability button and marks the first monster unit with a world indicator, then waits for that unit
 * to die. Damage to the living monster hides the pointer and records the time, and each update
 * shows the pointer again once no damage has landed for the configured delay. On death, every
 * tutorial indicator is destroyed, the army won camera animation plays, and Success is resolved
 * after the animation duration. A successful exit stops the pointer and completes the current game
 * phase.
 */
using System;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using RSG;
using Tutorial.Indicators;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_2
{
    public class GamePhaseHelicopterKillMonster : TutorialStepBehaviour
    {
        [Range(0, 3)]
        [Tooltip("The amount of time to wait before showing the pointer after no input received")]
        [SerializeField] private float _durationToWaitBeforeShowingPointer = 2;

        [SerializeField] [Tooltip("The duration of the army won animation before moving to next step")]
        [Range(0, 5)]
        private float _armyWonAnimationDuration = 3;

        private BaseUnit _dummyMonster;
        private Promise<StepResult> _promise;
        /// <summary>
        /// Time.time of the last damage; its initial 0 is never read while the pointer is still
        /// showing from enter, because the shown flag is checked first.
        /// </summary>
        private float _lastDamagedTime;
        private bool _isPointerShown;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();
            int mainAbilityIndex =
                AbilityUtil.GetMainAbilityIndex(PlayerControllerClient.Me.Unit.Type.IsArmyUnitType());

            MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.MainAbilityButton,
                HandpointerAnimationType.Click);
            _isPointerShown = true;

            if (PlayerControllerClient.Me.Unit.Abilities.GetAbilityByIndex(mainAbilityIndex) is BaseDamageAbility damageAbility)
            {
                // Called without an explicit amount, unlike the zero passed in the first phase's
                // kill step.
                damageAbility.DynamicDamageAmount.RecalculateDamage();
            }
            else
            {
                // Rejects the step and loads the preloader scene; nothing has been subscribed yet,
                // so the early return leaves no handlers to clear.
                _promise.Reject(new Exception("Unable to resolve GamePhaseHelicopterKillMonster because unit's as no BaseDamageAbility"));
                Scenes.LoadScene(Types.CobraSceneType.Preloader);
                return _promise;
            }
            
            _dummyMonster = Assets.Scripts.Managers.UnitManager.MonsterUnits[0];
            _dummyMonster.Damageable.Damaged += OnDummyMonsterDamaged;
            _dummyMonster.Damageable.Died += OnDummyMonsterDied;
            MonoSingleton<TutorialIndicatorManager>.instance.CreateWorldIndicator(_dummyMonster.CameraController.CameraFollowTarget);
            return _promise;
        }

        private void OnDummyMonsterDied(Damageable damageable)
        {
            MonoSingleton<TutorialIndicatorManager>.instance.DestroyAllIndicators();
            MonoSingleton<Assets.Scripts.Managers.CameraManager>.instance.ActivateWonAnimation(UnitMetaType.Army);
            // The step stays unresolved for the animation duration, so the won animation plays
            // before the next step starts.
            WaitFor(_armyWonAnimationDuration).Done(() => _promise.Resolve(StepResult.Success));
        }

        private void OnDummyMonsterDamaged(Damageable damageable)
        {
            // The killing blow is ignored here, so the pointer is left for OnStepExitSuccess to
            // stop.
            if (!damageable.IsAlive)
            {
                return;
            }

            _lastDamagedTime = Time.time;
            MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
            _isPointerShown = false;
        }

        protected override void OnStepExitSuccess()
        {
            MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
            MonoSingleton<TutorialFlowManager>.instance.CompleteCurrentGamePhase();
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
            TryShowMainAbilityPointer();
        }

        private void TryShowMainAbilityPointer()
        {
            // Checked on each update: with a delay of 2 and the last damage at t=5, nothing shows
            // at t=6.9 and the pointer returns at t=7; once the monster is dead the pointer does
            // not come back.
            if (!_dummyMonster.Damageable.IsAlive || _isPointerShown || Time.time - _lastDamagedTime < _durationToWaitBeforeShowingPointer)
            {
                return;
            }

            MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.MainAbilityButton,
                HandpointerAnimationType.Click);
            _isPointerShown = true;
        }

        protected override void ClearEventsListeners()
        {
            // Also guards the early-return path, where _dummyMonster was never assigned.
            if (_dummyMonster == null
                || _dummyMonster.Damageable == null)
            {
                return;
            }

            _dummyMonster.Damageable.Damaged -= OnDummyMonsterDamaged;
            _dummyMonster.Damageable.Died -= OnDummyMonsterDied;
        }
    }
}
