/*
 * Raises an event carrying a configurable name string each time its animator state is entered, so
 * one subscriber can tell several such states apart by that name.
 */
using System;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.AnimatorScripts
{
    public class OnEnterStateMachineBehaviour : StateMachineBehaviour
    {
        public event Action<string> OnStateEnterAction;

        [Tooltip("The string passed with the on enter event")]
        [SerializeField]
        private string _eventName = string.Empty;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            OnStateEnterAction.SafeInvoke(_eventName);
        }
    }
}
