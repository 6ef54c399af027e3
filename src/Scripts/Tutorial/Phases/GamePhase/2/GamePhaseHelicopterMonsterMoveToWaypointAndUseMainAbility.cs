/*
 * Tutorial step in which the invulnerable helicopter player watches the dummy monster head for the
 * next objective point and must hit it with the main ability. On entry the first monster unit is
 * revealed and its TutorialAI is sent toward the next objective point. The step listens both to
 * the monster's health and to the player's auto-aim target. Auto-aim changes move the hand pointer
 * between the joystick and the main ability button. The step resolves once the monster's life
 * ratio drops to the configured threshold, and on success the monster is set to follow the player
 * at the main ability's range.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Utils;
using RSG;
using Types;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_2
{
    public class GamePhaseHelicopterMonsterMoveToWaypointAndUseMainAbility : TutorialStepBehaviour
    {
        [UnityEngine.Range(0f, 1f)]
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("The amount of health (ratio) the monster should have in order to resolve this step")]
        private float _monsterTargetHealthToResolveStep = 0.9f;

        /// <summary>
        /// The last target reported by TargetAcquired, so repeated reports of the same target do
        /// not reactivate the pointer.
        /// </summary>
        private Transform _lastAcquiredTarget;
        private BaseUnit _dummyMonster;
        private TutorialAI _dummyMonsterAi;
        private Promise<StepResult> _promise;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();
            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(true);
            _dummyMonster = UnitManager.MonsterUnits[0];
            // This handler and the TargetAcquired one are attached before the AI check below. On
            // the rejection path they stay attached until ClearEventsListeners removes them.
            _dummyMonster.Damageable.HealthChanged += OnDummyMonsterHealthChanged;
            _dummyMonster.SetVisibility(true);
            PlayerControllerClient.Me.Unit.AutoAimController.AutoAimComponent.TargetAcquired += AutoAimComponentOnTargetAcquired;
            _dummyMonsterAi = TutorialUtil.SetUnitGoToTarget(_dummyMonster, ObjectivePointsManager.instance.GetNextPoint().transform.position);
            // A missing TutorialAI rejects the promise and loads the preloader scene instead of
            // activating the objective point.
            if (_dummyMonsterAi == null)
            {
                _promise.Reject(new Exception("DummyMonster expected to have TutorialAI component attached it"));
                Scenes.LoadScene(CobraSceneType.Preloader);
                return _promise;
            }
            ObjectivePointsManager.instance.ActivateNextPoint(_dummyMonster);

            return _promise;
        }

        private void AutoAimComponentOnTargetAcquired(Transform transform)
        {
            if (_lastAcquiredTarget == transform)
            {
                return;
            }

            // A null target means nothing is in aim, so the pointer prompts a joystick swipe; any
            // real target switches it to a click on the main ability button.
            if (transform == null)
            {
                TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.Joystick, HandpointerAnimationType.SwipeLeft);
            }
            else
            {
                TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.MainAbilityButton, HandpointerAnimationType.Click);
            }

            _lastAcquiredTarget = transform;
        }

        private void OnDummyMonsterHealthChanged(Damageable damageable, float lifeRatio)
        {
            // Reads the damageable's current LifeRatio rather than the lifeRatio argument.
            if (damageable.LifeRatio > _monsterTargetHealthToResolveStep)
            {
                return;
            }

            if (_dummyMonster != null && _dummyMonster.Damageable != null)
            {
                // Detached before resolving so that later health changes cannot resolve the
                // promise a second time.
                _dummyMonster.Damageable.HealthChanged -= OnDummyMonsterHealthChanged;
            }
            _promise.Resolve(StepResult.Success);
        }

        protected override void OnStepExitSuccess()
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
            // Which slot counts as the main ability depends on whether the player's unit type is
            // an army unit type.
            int mainAbilityIndex = AbilityUtil.GetMainAbilityIndex(PlayerControllerClient.Me.Unit.Type.IsArmyUnitType());
            var mainAbility = PlayerControllerClient.Me.Unit.Abilities.GetAbilityByIndex(mainAbilityIndex);
            var distanceFromPlayer = AbilityUtil.GetAbilityRange(mainAbility);
            // The main ability's range becomes the distance the monster keeps while following the
            // player.
            TutorialUtil.SetUnitFollowTarget(_dummyMonster, PlayerControllerClient.Me.Unit.gameObject, distanceFromPlayer);
        }

        protected override void OnStepExitFailed()
        {
            //Empty:
        }

        protected override void OnStepUpdate()
        {
            //Empty:
        }

        protected override void ClearEventsListeners()
        {
            if (_dummyMonster != null && _dummyMonster.Damageable != null)
            {
                _dummyMonster.Damageable.HealthChanged -= OnDummyMonsterHealthChanged;
            }

            // The auto-aim handler is detached only while the player's unit and its auto-aim
            // component still exist.
            if (PlayerControllerClient.Me.Unit != null && PlayerControllerClient.Me.Unit.AutoAimController.AutoAimComponent != null)
            {
                PlayerControllerClient.Me.Unit.AutoAimController.AutoAimComponent.TargetAcquired -= AutoAimComponentOnTargetAcquired;
            }
        }
    }
}
