/*
 * Holds one level block's name, theme, width, depth, difficulty and its per-cell and terrain data
 * arrays as a ScriptableObject asset.
 */
namespace Assets.Scripts.LevelDesign
{
    using UnityEngine;
    using global::Types;

    /// <summary>
    /// Level block data structure
    /// </summary>
    public class BlockData : ScriptableObject
    {
        public string Name;
        public ThemeType Theme;
        public uint Width;
        public uint Depth;
        public uint Difficulty;
        public CellData[] CellDataArray;
        public CobraTerrainData[] TerrainDataArray;
    }
}
