/*
 * Animator state behaviour that, on every exit from the state it is attached to, tells the shared
 * CameraManager instance that the cinematic state has ended.
 */
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.AnimatorScripts
{
    public class CameraOnExitStateMachineBehaviour : StateMachineBehaviour
    {
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            MonoSingleton<CameraManager>.instance.OnCinematicStateExit();
        }
    }
}
