/*
 * A value type pairing an ability type with a level, copied on assignment.
 */
using Assets.Scripts.Types;

namespace Assets.Scripts.Abilities
{
    public struct AbilityMetaData
    {
        public AbilityType Type;
        public int Level;

        public AbilityMetaData(AbilityType type, int level)
        {
            Type = type;
            Level = level;
        }
    }
}
