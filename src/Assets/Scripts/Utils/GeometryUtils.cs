using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class GeometryUtils
    {
        // Where line a (through a1 and a2) crosses segment b (from b1 to b2); null if they are parallel or the
        // crossing lies outside the segment.
        public static Vector2? GetLineIntersectionPoint(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
        {
            Vector2 aDirection = a2 - a1;
            Vector2 bDirection = b2 - b1;
            float denominator = aDirection.x * bDirection.y - aDirection.y * bDirection.x;
            if (Mathf.Approximately(denominator, 0f))
            {
                return null;
            }

            Vector2 offset = b1 - a1;
            float bPosition = (offset.x * aDirection.y - offset.y * aDirection.x) / denominator;
            if (bPosition < 0f || bPosition > 1f)
            {
                return null;
            }

            return b1 + bDirection * bPosition;
        }
    }
}
