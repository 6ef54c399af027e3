using BehaviorDesigner.Runtime;

namespace RalriVia.Core
{
    // A bot's mindset as a Behavior Designer tree variable.
    [System.Serializable]
    public class SharedMindsetState : SharedVariable<MindsetState>
    {
        public static implicit operator SharedMindsetState(MindsetState value)
        {
            var shared = new SharedMindsetState();
            shared.mValue = value;
            return shared;
        }
    }
}
