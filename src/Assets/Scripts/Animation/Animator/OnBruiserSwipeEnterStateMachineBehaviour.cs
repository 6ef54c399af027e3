/*
 * Each time its animator state is entered, reads the SwipeSideToggle bool and writes back the
 * opposite value, so the parameter alternates between true and false on successive entries.
 */
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.AnimatorScripts
{
    public class OnBruiserSwipeEnterStateMachineBehaviour : StateMachineBehaviour
    {
        /// <summary>
        /// The hash is looked up once per instance from the shared parameter table, not on every
        /// state entry.
        /// </summary>
        private int _swipeSideToggleBoolHash = AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.SwipeSideToggle];

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            bool swipeSideToggle = animator.GetBool(_swipeSideToggleBoolHash);
            animator.TrySetBool(_swipeSideToggleBoolHash, !swipeSideToggle);
        }
    }
}
