/*
 * Waits a configurable delay, then shows a warning message and sends the dummy monster toward the
 * next objective point, activating that point with the monster. Each time the monster's TutorialAI
 * raises StateResolved, a counter advances. The monster is then sent to the following point until
 * two points are reached, at which point the step resolves Success.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Tutorial;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCityMonsterDestroysBuildings : TutorialStepBehaviour
    {
        [Tooltip("The warning message text"), TextArea, SerializeField] private string _warningMessage;
        [Tooltip("The amount of time we wait before showing the new monster warning message"), Range(0, 4), SerializeField] private float _timeToWaitBeforeShowingWarningMessage = 2.0f;
        
        private Promise<StepResult> _promise;
        private TutorialAI _tutorialAi;
        private BaseUnit _dummyMonster;
        /// <summary>
        /// Counts StateResolved events; compared with NUMBER_OF_OBJECTIVE_POINTS_TO_REACH.
        /// </summary>
        private int _objectivePointsReached;
        private const int NUMBER_OF_OBJECTIVE_POINTS_TO_REACH = 2;
        
        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();
        
            _dummyMonster = UnitManager.MonsterUnits[0];

            // The monster stays idle during the delay; movement and the warning start together
            // once it ends.
            WaitFor(_timeToWaitBeforeShowingWarningMessage).Done(() =>
            {
                GoToNextObjectivePointAndDestroyBuildings();
                GameUIManager.instance.InGameAnnouncement.TryPlayMessage(_warningMessage, false);
            });
            
            return _promise;
        }

        private void GoToNextObjectivePointAndDestroyBuildings()
        {
            var nextObjectivePoint = ObjectivePointsManager.instance.GetNextPoint();
            ObjectivePointsManager.instance.ActivateNextPoint(_dummyMonster, false);

            // Each call replaces _tutorialAi with the AI returned for the new target and
            // subscribes to its StateResolved.
            _tutorialAi = TutorialUtil.SetUnitGoToTarget(_dummyMonster, nextObjectivePoint.transform.position);
            _tutorialAi.StateResolved += TutorialAiOnStateResolved;
        }

        private void TutorialAiOnStateResolved(int i)
        {
            // Trace: the first resolve makes the count 1, which is below 2, so the monster goes to
            // the next point; the second makes it 2 and resolves the step. The state index
            // argument is ignored.
            _objectivePointsReached++;
            if (_objectivePointsReached < NUMBER_OF_OBJECTIVE_POINTS_TO_REACH)
            {
                GoToNextObjectivePointAndDestroyBuildings();
                return;
            }
            
            // Guards against resolving twice.
            if (_promise == null)
                return;

            _promise.Resolve(StepResult.Success);
            _promise = null;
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
            // Unsubscribes only from the AI stored most recently.
            if (_tutorialAi != null)
                _tutorialAi.StateResolved -= TutorialAiOnStateResolved;
        }
    }
}
