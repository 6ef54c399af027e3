using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class CollisionUtil
    {
        private const int DEFAULT_MAX_ITERATIONS = 10;

        // The layers the object's layer collides with, from the physics layer collision matrix.
        public static int GetCollisionBitmask(this GameObject gameObject)
        {
            int mask = 0;
            for (int layer = 0; layer < 32; layer++)
            {
                if (!Physics.GetIgnoreLayerCollision(gameObject.layer, layer))
                {
                    mask |= 1 << layer;
                }
            }

            return mask;
        }

        // A random point of the area (x, z on the ground, y = 0) where a sphere of the radius touches no collider of
        // the mask; null if none was found in maxIterations tries.
        public static Vector3? FindCollisionFreeRandomPosition(Rect area, float radius, int layerMask = Physics.AllLayers,
            int maxIterations = DEFAULT_MAX_ITERATIONS)
        {
            for (int i = 0; i < maxIterations; i++)
            {
                var position = new Vector3(Random.Range(area.xMin, area.xMax), 0f, Random.Range(area.yMin, area.yMax));
                if (!Physics.CheckSphere(position, radius, layerMask))
                {
                    return position;
                }
            }

            return null;
        }
    }
}
