using BehaviorDesigner.Runtime;

namespace Behavior_Designer.Runtime.Variables
{
    // A damageable a bot's tree works with (GoToDamageable, TargetLifeTooLow), as a Behavior Designer variable.
    [System.Serializable]
    public class SharedDamageable : SharedVariable<Damageable>
    {
        public static implicit operator SharedDamageable(Damageable value)
        {
            var shared = new SharedDamageable();
            shared.mValue = value;
            return shared;
        }
    }
}
