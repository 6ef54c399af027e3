using UnityEngine;

namespace MideRel.Extensions
{
    public static class BoundsExtensions
    {
        // The smallest bounds holding both.
        public static Bounds CombineBounds(this Bounds bounds, Bounds other)
        {
            Bounds combined = bounds;
            combined.Encapsulate(other);
            return combined;
        }
    }
}
