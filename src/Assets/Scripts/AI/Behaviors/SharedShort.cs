/*
 * Shared short variable for behavior trees; the implicit conversion lets a plain short be assigned
 * directly.
 */
using System;

namespace Assets.Scripts.AI.Behaviors
{
	[Serializable]
	public class SharedShort : BehaviorDesigner.Runtime.SharedVariable<short>
	{
        public static implicit operator SharedShort(short value)
        {
            var sharedShort = new SharedShort();
            sharedShort.mValue = value;
            return sharedShort;
        }
	}
}
