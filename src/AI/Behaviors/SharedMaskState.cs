/*
 * Lets a plain MaskState be assigned wherever this shared variable type is expected, wrapping it
 * in a fresh instance.
 */
using Assets.Scripts.Networking.V2.Player;
using BehaviorDesigner.Runtime;

namespace AI.Behaviors
{
    [System.Serializable]
    public class SharedMaskState : SharedVariable<MaskManager.MaskState>
    {
        public static implicit operator SharedMaskState(MaskManager.MaskState value) { 
            var shared = new SharedMaskState();
            shared.mValue = value;
            return shared;
        }
    }
}
