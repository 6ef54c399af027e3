/*
 * Raises a parameterless event each time its animator state exits, so other code can subscribe to
 * the end of that state.
 */
using System;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.AnimatorScripts
{
    public class OnChestUnlockSummaryOutExitSMB : StateMachineBehaviour
    {
        public event Action OnStateExitAction;

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            OnStateExitAction.SafeInvoke();
        }
    }
}
