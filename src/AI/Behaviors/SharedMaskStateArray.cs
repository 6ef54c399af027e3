/*
 * Wraps a MaskState array in a new shared variable; the array is stored by reference, not copied.
 */
using Assets.Scripts.Networking.V2.Player;
using BehaviorDesigner.Runtime;

namespace AI.Behaviors
{
    public class SharedMaskStateArray : SharedVariable<MaskManager.MaskState[]>
    {
        public static implicit operator SharedMaskStateArray(MaskManager.MaskState[] value)
        {
            var shared = new SharedMaskStateArray();
            shared.mValue = value;
            return shared;
        }
    }
}
