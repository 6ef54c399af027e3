using System;
using MideRel.Utils;
using UnityEngine;

namespace Assets.Scripts.Utils.Animation.StateMachineTriggers
{
    // Watches an animator's current state (base layer) every frame and calls the callbacks of the states it enters
    // and leaves, until disposed.
    public class AnimatorTriggersController : IDisposable
    {
        private readonly Animator _animator;
        private readonly AnimatorStateTriggerData[] _triggers;
        private AnimatorStateTriggerData _currentTrigger;
        private bool _isDisposed;

        public AnimatorTriggersController(Animator animator, AnimatorStateTriggerData[] triggers)
        {
            _animator = animator;
            _triggers = triggers ?? new AnimatorStateTriggerData[0];
            JBMonoHelper.HelperGameObject.OnUpdateFrame += OnUpdateFrame;
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            JBMonoHelper.HelperGameObject.OnUpdateFrame -= OnUpdateFrame;
        }

        private void OnUpdateFrame()
        {
            if (_animator == null || !_animator.isInitialized)
            {
                return;
            }

            AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
            AnimatorStateTriggerData trigger = Array.Find(_triggers, data => stateInfo.IsName(data.StateName));
            if (trigger == _currentTrigger)
            {
                return;
            }

            AnimatorStateTriggerData previousTrigger = _currentTrigger;
            _currentTrigger = trigger;

            if (previousTrigger != null && previousTrigger.OnStateExit != null)
            {
                previousTrigger.OnStateExit();
            }

            if (trigger != null && trigger.OnStateEnter != null)
            {
                trigger.OnStateEnter();
            }
        }
    }
}
