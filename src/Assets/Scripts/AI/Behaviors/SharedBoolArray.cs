/*
 * Shared bool array variable for behavior trees; the implicit conversion wraps the given array
 * itself, not a copy.
 */
using System;

namespace Assets.Scripts.AI.Behaviors
{
	[Serializable]
	public class SharedBoolArray : BehaviorDesigner.Runtime.SharedVariable<bool[]>
	{
        public static implicit operator SharedBoolArray(bool[] value)
        {
            var sharedBoolArray = new SharedBoolArray();
            sharedBoolArray.mValue = value;
            return sharedBoolArray;
        }
	}
}
