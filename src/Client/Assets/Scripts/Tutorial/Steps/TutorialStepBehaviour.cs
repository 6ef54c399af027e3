/*
 * Runs one tutorial step as a state of the tutorial bot's Animator. On entering the state it
 * starts the subclass's step promise. When that promise resolves, it sets the Advance or Fail
 * trigger, removes the step's listeners, runs the matching exit hook and, if enabled, raises
 * TutorialStepResolved. Instance points at the active step from entry until resolution or
 * ForceStateExit. A per-step PromiseTimer is advanced only from OnStateUpdate, so WaitFor and
 * WaitForTouch resolve only while the state keeps updating.
 */
using System;
using RSG;
using UnityEngine;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Tutorial {
    /// <summary>
    /// Each tutorial step is represented as Unity's state (part of animator of tutorial bot).
    /// "Tutorial flow" is represented in animator as state machine
    /// </summary>
    public abstract class TutorialStepBehaviour : StateMachineBehaviour{
        [Tooltip("Determines whether we should send an analytic event when completing this step")]
        [SerializeField] private bool _shouldSendAnalyticEvent;
        [Tooltip("The name of the tutorial step (used for analytics purposes)")]
        [SerializeField] private string _tutorialStepName;
        private readonly PromiseTimer _promiseTimer = new PromiseTimer();
        /// <summary>
        /// Static, so one subscriber hears every step that has _shouldSendAnalyticEvent set. The
        /// arguments are success and _tutorialStepName.
        /// </summary>
        public static event Action<bool, string> TutorialStepResolved;
        public static TutorialStepBehaviour Instance { get; private set; }
        protected Animator Animator { get; private set; }

        protected enum StepResult {
            Success,
            Fail
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
            Instance = this;
            Animator = animator;
            // The trigger is chosen and set first so the animator can move on before listeners are
            // cleared and the exit hook runs.
            OnStepEnter().Done(result => {
                var triggerType = result == StepResult.Success ? TutorialTriggerType.Advance : TutorialTriggerType.Fail;
                // Looks up the animator hash for the chosen trigger type and sets it on the
                // animator saved at entry.
                Animator.TrySetTrigger(TutorialFlowManager.TutorialStepTriggerAnimatorHashes[triggerType]);
                ClearEventsListeners();
                if (result == StepResult.Success) {
                    OnStepExitSuccess();
                } else {
                    OnStepExitFailed();
                }
                if (_shouldSendAnalyticEvent) {
                    TutorialStepResolved.SafeInvoke(result == StepResult.Success, _tutorialStepName);
                }
                Instance = null;
            });
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
            _promiseTimer.Update(Time.deltaTime);
            OnStepUpdate();
        }

        /// <summary>
        /// Clears listeners and Instance only: no trigger is set, no exit hook runs and no
        /// analytics event is raised.
        /// </summary>
        public void ForceStateExit() {
            ClearEventsListeners();
            Instance = null;
        }

        protected abstract IPromise<StepResult> OnStepEnter();
        protected abstract void OnStepExitSuccess();
        protected abstract void OnStepExitFailed();
        protected abstract void OnStepUpdate();
        protected abstract void ClearEventsListeners();

        protected IPromise WaitFor(float duration) {
            return _promiseTimer.WaitFor(duration);
        }

        protected IPromise WaitForTouch() {
            // Checked on each timer update, it resolves on the first frame the primary mouse
            // button (index 0) goes down.
            return _promiseTimer.WaitUntil(inputData => Input.GetMouseButtonDown(0));
        }
    }
}
