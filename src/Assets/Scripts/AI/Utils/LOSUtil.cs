using System;

namespace Assets.Scripts.AI.Utils
{
    /// <summary>
    /// Line of sight over a grid (InfluenceMaskManager's line of fire mask): recursive shadowcasting from an origin cell
    /// over the eight octants within a radius. Cells outside the caller's grid (its callbacks index past the grid) count
    /// as blocked and are not reported.
    /// </summary>
    public static class LOSUtil
    {
        // The octant transforms: a cell (col, row) of octant i is (x + col * xx + row * xy, z + col * zx + row * zy).
        private static readonly int[] Xx = { 1, 0, 0, -1, -1, 0, 0, 1 };
        private static readonly int[] Xy = { 0, 1, -1, 0, 0, -1, 1, 0 };
        private static readonly int[] Zx = { 0, 1, 1, 0, 0, -1, -1, 0 };
        private static readonly int[] Zy = { 1, 0, 0, 1, -1, 0, 0, -1 };

        public static void ComputeFieldOfViewWithShadowCasting(int originX, int originZ, int radius, Func<int, int, bool> isBlocking, Action<int, int> setVisible)
        {
            if (isBlocking == null || setVisible == null || radius < 0)
            {
                return;
            }

            TrySetVisible(originX, originZ, setVisible);
            for (var octant = 0; octant < 8; octant++)
            {
                CastLight(originX, originZ, radius, 1, 1f, 0f, octant, isBlocking, setVisible);
            }
        }

        private static void CastLight(int originX, int originZ, int radius, int row, float startSlope, float endSlope, int octant,
            Func<int, int, bool> isBlocking, Action<int, int> setVisible)
        {
            if (startSlope < endSlope)
            {
                return;
            }

            var radiusSquared = radius * radius;
            var nextStartSlope = startSlope;
            for (var distance = row; distance <= radius; distance++)
            {
                var blocked = false;
                for (var deltaX = -distance; deltaX <= 0; deltaX++)
                {
                    var deltaZ = -distance;
                    var leftSlope = (deltaX - 0.5f) / (deltaZ + 0.5f);
                    var rightSlope = (deltaX + 0.5f) / (deltaZ - 0.5f);
                    if (startSlope < rightSlope)
                    {
                        continue;
                    }

                    if (endSlope > leftSlope)
                    {
                        break;
                    }

                    var x = originX + deltaX * Xx[octant] + deltaZ * Xy[octant];
                    var z = originZ + deltaX * Zx[octant] + deltaZ * Zy[octant];
                    if (deltaX * deltaX + deltaZ * deltaZ < radiusSquared)
                    {
                        TrySetVisible(x, z, setVisible);
                    }

                    var cellBlocks = IsBlocking(x, z, isBlocking);
                    if (blocked)
                    {
                        if (cellBlocks)
                        {
                            nextStartSlope = rightSlope;
                            continue;
                        }

                        blocked = false;
                        startSlope = nextStartSlope;
                    }
                    else if (cellBlocks && distance < radius)
                    {
                        blocked = true;
                        CastLight(originX, originZ, radius, distance + 1, startSlope, leftSlope, octant, isBlocking, setVisible);
                        nextStartSlope = rightSlope;
                    }
                }

                if (blocked)
                {
                    break;
                }
            }
        }

        private static bool IsBlocking(int x, int z, Func<int, int, bool> isBlocking)
        {
            try
            {
                return isBlocking(x, z);
            }
            catch (IndexOutOfRangeException)
            {
                return true;
            }
        }

        private static void TrySetVisible(int x, int z, Action<int, int> setVisible)
        {
            try
            {
                setVisible(x, z);
            }
            catch (IndexOutOfRangeException)
            {
            }
        }
    }
}
