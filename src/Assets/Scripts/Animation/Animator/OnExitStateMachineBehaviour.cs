/*
 * Exit counterpart of the enter behaviour: raises an event carrying the configured name string
 * each time its animator state is exited, so subscribers can tell which state ended.
 */
using System;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.AnimatorScripts
{
    public class OnExitStateMachineBehaviour : StateMachineBehaviour
    {
        public event Action<string> OnStateExitAction;

        [Tooltip("The string passed with the on exit event")]
        [SerializeField]
        private string _eventName = string.Empty;

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            OnStateExitAction.SafeInvoke(_eventName);
        }
    }
}
