/*
 * Asset pairing cell types with display colors, kept in two separate lists, one for buildings and
 * one for cells.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    [System.Serializable]
    public class CellColorData
    {
        public CellType Type;
        public Color32 Color;
    }

    public class CellColors : ScriptableObject
    {
        public List<CellColorData> BuildingColorsData;
        public List<CellColorData> CellColorsData;
    }
}
