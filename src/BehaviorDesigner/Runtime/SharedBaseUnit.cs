// The game's own Behavior Designer variable (declared in the library's namespace, where GoToUnit names it): a unit
// a bot's tree works with.
namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedBaseUnit : SharedVariable<BaseUnit>
    {
        public static implicit operator SharedBaseUnit(BaseUnit value)
        {
            var shared = new SharedBaseUnit();
            shared.mValue = value;
            return shared;
        }
    }
}
