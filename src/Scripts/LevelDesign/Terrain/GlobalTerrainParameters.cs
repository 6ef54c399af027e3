/*
 * Asset holding shared terrain shape values; LayerPositionUtil lifts building cells by
 * BevelOffsetAmount.
 */
using UnityEngine;

namespace Assets.Scripts.LevelDesign.Terrain
{
    public class GlobalTerrainParameters : ScriptableObject
    {
        public float BevelOutSizeAmount;
        public float BevelOffsetAmount;
        public float CrossAmount;
    }
}
