/*
 * Runs the tutorial step in which the dummy monster attacks the player's helicopter. Entering the
 * step makes the player damageable and gives the first monster unit's TutorialAI the player's
 * damageable as its attack target, along with a health threshold. The promise resolves only from
 * the AI's StateResolved callback, once the attacking-target state resolves. That callback idles
 * the monster and forces the player's health regeneration back on before resolving. Leaving with
 * success makes the player invulnerable again.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using RSG;

namespace Tutorial.Phases.Game_Phase_2
{
    public class GamePhaseHelicopterMonsterHitHelicopter : TutorialStepBehaviour
    {
        /// <summary>
        /// Created fresh on each step entry and resolved only in MonsterAiStateResolved.
        /// </summary>
        private Promise<StepResult> _promise;
        private TutorialAI _dummyMonsterAi;

        [UnityEngine.Range(0f, 1f)]
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("The helicopter's target health to resolve monster's attack target state")]
        private float _targetDamagedHealthToResolveState = 0.5f;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();
            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(false);
            // Assumes at least one monster unit exists; indexing an empty collection throws here,
            // before the promise is returned.
            var monster = UnitManager.MonsterUnits[0];
            _dummyMonsterAi = TutorialUtil.SetUnitAttackTarget(monster, PlayerControllerClient.Me.Unit.Damageable, _targetDamagedHealthToResolveState);
            // The AI is kept in a field so ClearEventsListeners can detach this handler later.
            _dummyMonsterAi.StateResolved += MonsterAiStateResolved;

            return _promise;
        }

        private void MonsterAiStateResolved(int stateIndex)
        {
            const int attackingTargetIndex = 3;
            // Any other resolved state index is ignored, so the step keeps waiting until the
            // attacking-target state reports resolved.
            if (stateIndex != attackingTargetIndex)
            {
                return;
            }

            // Stop the Monster actions
            const int idleIndex = 2;
            _dummyMonsterAi.SetBehaviorState(idleIndex);

            // Restore player's health regeneration to its original state
            var playerPassiveHealthRegeneration = PlayerControllerClient.Me.Unit.GetComponent<PassiveHealthRegeneration>();
            if (playerPassiveHealthRegeneration == null)
            {
                UnityEngine.Debug.LogError("No PassiveHealthRegeneration component found on local player");
            }
            else
            {
                // Forced on here because the player's regeneration is not restarted anywhere else
                // in this step.
                playerPassiveHealthRegeneration.ForceHealthRegenerationActivation();
            }


            _promise.Resolve(StepResult.Success);
        }

        protected override void OnStepExitSuccess()
        {
            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(true);
        }

        protected override void OnStepExitFailed()
        {
            // Empty
        }

        protected override void OnStepUpdate()
        {
            // Empty
        }

        protected override void ClearEventsListeners()
        {
            if (_dummyMonsterAi != null)
            {
                _dummyMonsterAi.StateResolved -= MonsterAiStateResolved;
            }
        }
    }
}
