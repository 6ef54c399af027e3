using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Utils
{
    public static class DictionaryExtensions
    {
        // The entry at the index in the dictionary's enumeration order.
        public static KeyValuePair<TKey, TValue> GetElementAt<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, int index)
        {
            return dictionary.ElementAt(index);
        }
    }
}
