/*
 * Removes the player's invulnerability and makes the dummy monster attack the player's unit,
 * passing a target life ratio of 0. The step resolves Success when that AI reports state index 3.
 * If the monster has an InfernoRageAbility, it is force-activated after a delay. After that,
 * OnStepUpdate re-activates it whenever its BuffDuration has elapsed. Exiting with success enables
 * the suicide button.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCityMonsterKillsPlayer : TutorialStepBehaviour
    {
        [Tooltip("The amount of time to wait before activating the Monster's Inferno Rage ability for the first time"), SerializeField] private float _delayBeforeActivatingInfernoRageForTheFirstTime = 2.5f;
        
        private Promise<StepResult> _promise;
        private TutorialAI _tutorialAi;
        private BaseUnit _dummyMonster;
        private InfernoRageAbility _infernoRageAbility;
        private float _lastInfernoRageActivationTime;
        /// <summary>
        /// Keeps OnStepUpdate from re-activating the ability before the delayed first activation
        /// has happened.
        /// </summary>
        private bool _infernoRageActivated;
        /// <summary>
        /// Passed to SetUnitAttackTarget as the target life ratio.
        /// </summary>
        private const float DEAD_TARGET_LIFE_RATIO = 0;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            // Earlier steps in this phase made the player invulnerable; clearing it here lets the
            // monster kill the player.
            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(false);
            _dummyMonster = UnitManager.MonsterUnits[0];
            
            // Inferno Rage is scheduled before the attack target is set; both run independently
            // afterward.
            SetupInfernoRage();
            SetupPlayerTarget();
            
            return _promise;
        }

        private void SetupPlayerTarget()
        {
            _tutorialAi = TutorialUtil.SetUnitAttackTarget(_dummyMonster, PlayerControllerClient.Me.Unit.Damageable, DEAD_TARGET_LIFE_RATIO);
            _tutorialAi.StateResolved += OnTutorialAiStateResolved;
        }

        private void SetupInfernoRage()
        {
            // Returns null when the monster lacks the ability, and then no activation is ever
            // scheduled.
            _infernoRageAbility = _dummyMonster.Abilities.GetAbility<InfernoRageAbility>(false);
            if (_infernoRageAbility == null)
                return;
            
            WaitFor(_delayBeforeActivatingInfernoRageForTheFirstTime).Done(() =>
            {
                _infernoRageActivated = true;
                ActivateInfernoRage();
            });
        }

        private void OnTutorialAiStateResolved(int stateIndex)
        {
            // Only state index 3 resolves the step; every other resolved state is ignored.
            if (_promise == null || stateIndex != 3) 
                return;

            _promise.Resolve(StepResult.Success);
            _promise = null;
        }

        private void ActivateInfernoRage()
        {
            _lastInfernoRageActivationTime = Time.time;
            _infernoRageAbility.ForceActivate(true);
        }

        protected override void OnStepExitSuccess()
        {
            GameUIManager.instance.SetSuicideButton(true);
        }

        protected override void OnStepExitFailed()
        {
            
        }

        protected override void OnStepUpdate()
        {
            if (!_infernoRageActivated)
                return;

            if (_infernoRageAbility == null) 
                return;
            
            // Re-activates once a full BuffDuration has passed since the last activation; e.g.
            // with a duration of 5 and activation at 12.0, the next is at 17.0.
            if (Time.time - _lastInfernoRageActivationTime < _infernoRageAbility.BuffDuration) 
                return;

            ActivateInfernoRage();
        }

        protected override void ClearEventsListeners()
        {
            if (_tutorialAi != null)
                _tutorialAi.StateResolved -= OnTutorialAiStateResolved;
        }
    }
}
