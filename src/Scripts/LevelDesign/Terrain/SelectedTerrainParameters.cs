/*
 * Static terrain selection, filled from a CobraTerrainData or reset to a sidewalk tile on the
 * terrain layer; readers see the values of whichever call ran last.
 */
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    public static class SelectedTerrainParameters
    {
        public static TerrainType Type;
        public static LayerType Layer;

        public static void PushParametersFromOtherTerrainData(CobraTerrainData terrainData)
        {
            Layer = terrainData.Layer;
            Type = terrainData.Type;
        }

        public static void ResetTerrainParameters()
        {
            Layer = LayerType.Terrain;
            Type = TerrainType.Sidewalk;
        }
    }
}
