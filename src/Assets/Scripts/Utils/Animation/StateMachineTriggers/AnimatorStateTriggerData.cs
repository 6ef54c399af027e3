using System;

namespace Assets.Scripts.Utils.Animation.StateMachineTriggers
{
    // Callbacks for when an animator enters and leaves the named state (either may be null).
    public class AnimatorStateTriggerData
    {
        public AnimatorStateTriggerData(string stateName, Action onStateEnter, Action onStateExit)
        {
            StateName = stateName;
            OnStateEnter = onStateEnter;
            OnStateExit = onStateExit;
        }

        public string StateName { get; private set; }
        public Action OnStateEnter { get; private set; }
        public Action OnStateExit { get; private set; }
    }
}
