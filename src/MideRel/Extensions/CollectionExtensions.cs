using System;
using System.Collections.Generic;

namespace MideRel.Extensions
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection)
        {
            if (collection == null)
            {
                return true;
            }

            var sizedCollection = collection as ICollection<T>;
            if (sizedCollection != null)
            {
                return sizedCollection.Count == 0;
            }

            using (IEnumerator<T> enumerator = collection.GetEnumerator())
            {
                return !enumerator.MoveNext();
            }
        }

        public static int GetIndexOf<T>(this IList<T> list, T item)
        {
            return list == null ? -1 : list.IndexOf(item);
        }

        public static T GetLast<T>(this IList<T> list)
        {
            return list.IsNullOrEmpty() ? default(T) : list[list.Count - 1];
        }

        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                list.Add(item);
            }
        }

        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            foreach (T item in collection)
            {
                action(item);
            }
        }

        // The value stored under the key, or null when the key is absent.
        public static TValue? GetValueOrNull<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : struct
        {
            TValue value;
            if (dictionary != null && dictionary.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }

        // Shuffles the list in place (Fisher-Yates over UnityEngine.Random) and returns it.
        public static IList<T> RandomShuffle<T>(this IList<T> list)
        {
            if (list == null)
            {
                return null;
            }

            for (int index = list.Count - 1; index > 0; index--)
            {
                int swapIndex = UnityEngine.Random.Range(0, index + 1);
                T swapped = list[index];
                list[index] = list[swapIndex];
                list[swapIndex] = swapped;
            }

            return list;
        }

        // Replaces every float value (also inside nested dictionaries and lists) with the same value as a double.
        public static void FloatsToDoubles(this IDictionary<string, object> dictionary)
        {
            if (dictionary == null)
            {
                return;
            }

            foreach (string key in new List<string>(dictionary.Keys))
            {
                dictionary[key] = FloatToDouble(dictionary[key]);
            }
        }

        private static object FloatToDouble(object value)
        {
            if (value is float)
            {
                return (double)(float)value;
            }

            var nestedDictionary = value as IDictionary<string, object>;
            if (nestedDictionary != null)
            {
                nestedDictionary.FloatsToDoubles();
                return nestedDictionary;
            }

            var nestedList = value as IList<object>;
            if (nestedList != null)
            {
                for (int index = 0; index < nestedList.Count; index++)
                {
                    nestedList[index] = FloatToDouble(nestedList[index]);
                }
            }

            return value;
        }
    }
}
