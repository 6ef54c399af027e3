// Stand-in for the RSG C-Sharp-Promise library's RSG.Promises namespace: its Each extension over sequences.
using System;
using System.Collections.Generic;

namespace RSG.Promises
{
    public static class EnumerableExt
    {
        public static void Each<T>(this IEnumerable<T> source, Action<T> fn)
        {
            foreach (var item in source)
            {
                fn(item);
            }
        }
    }
}
