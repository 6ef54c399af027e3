using System;
using System.Linq;

namespace Assets.Scripts.Utils
{
    // A value per enum member, kept in an array indexed by the member's numeric value.
    public class EnumDictionary<TEnum, TValue> where TEnum : struct, Enum
    {
        private readonly TValue[] _values;

        public EnumDictionary()
        {
            int[] members = Enum.GetValues(typeof(TEnum)).Cast<object>().Select(Convert.ToInt32).ToArray();
            _values = new TValue[members.Length == 0 ? 0 : members.Max() + 1];
        }

        public TValue this[int index]
        {
            get { return _values[index]; }
            set { _values[index] = value; }
        }
    }
}
