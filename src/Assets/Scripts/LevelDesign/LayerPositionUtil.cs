/*
 * Maps a layer to the height at which its cells sit: terrain at zero, buildings just above the
 * sidewalk bevel, and unrestricted at whatever height the editor's current cell selection holds.
 */
using System;
using Assets.Scripts.LevelDesign.Terrain;
using Assets.Scripts.Types;

namespace Assets.Scripts.LevelDesign
{
    public static class LayerPositionUtil
    {
        /// <summary>
        /// Added to the sidewalk bevel offset so building-layer cells sit slightly above it.
        /// </summary>
        private const float Y_OFFSET = 0.05f;

        public static float GetYPosition(LayerType layerType)
        {
            switch (layerType)
            {
                case LayerType.Terrain:
                {
                    return 0f;
                }
                case LayerType.Buildings:
                {
                    return GlobalTerrainParametersManager.GetTerrainParametersWithType(TerrainType.Sidewalk).BevelOffsetAmount + Y_OFFSET;
                }
                case LayerType.Unrestricted:
                {
                    // Reads shared static state, so the result depends on the last push or reset
                    // in SelectedCellParameters.
                    return SelectedCellParameters.PositionY;
                }
                default:
                    throw new ArgumentOutOfRangeException("Provided layerType is OutOfRange", layerType, null);
            }
        }
    }
}
