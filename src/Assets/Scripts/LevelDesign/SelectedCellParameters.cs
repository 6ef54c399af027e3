/*
 * Holds the currently selected cell settings in static fields shared by the whole program.
 * PushParametersFromOtherCellData copies a CellData into them and ResetCellParamaters restores
 * defaults, while LayerPositionUtil reads PositionY for unrestricted-layer cells. Because the
 * state is static, every reader sees whichever of these calls ran last.
 */
using Assets.Scripts.Types;
using Types;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    public static class SelectedCellParameters
    {
        public static float PositionX;
        public static float PositionZ;
        public static float PositionY;
        
        public static float ScaleX;
        public static float ScaleZ;
        public static float ScaleY;

        public static float Health;
        public static float Rotation;

        public static LayerType LayerType;
        public static UnitMetaType UnitMetaType;

        public static CellType Type;
        public static DestructionValueType DestructionValueType;

        public static bool ZoneIsFill;

        public static int ZoneDepthOutline;
        public static int ZoneWidthOutline;
        public static int ZoneNumberOfStrips;

        public static CityPropType CityPropType;
        public static BuildingType BuildingType;
        public static BoundsPropType BoundsPropType;

        public static RiftType RiftType;

        public static int ZoneNumberOfEmptyCells;

        public static ushort SortedIndex;

        /// <summary>
        /// Copies every field this class holds from the given cell. PositionY comes from
        /// LocalPosition, which is the layer height from LayerPositionUtil for any layer other than
        /// Unrestricted, and the cell's own stored offset only for Unrestricted.
        /// </summary>
        public static void PushParametersFromOtherCellData(CellData cellData)
        {
            // CellData keeps the horizontal position as a Vector2 whose y component comes back
            // here as the world z.
            PositionX = cellData.LocalPosition.x;
            PositionZ = cellData.LocalPosition.z;
            PositionY = cellData.LocalPosition.y;

            ScaleX = cellData.LocalScale.x;
            ScaleZ = cellData.LocalScale.z;
            ScaleY = cellData.LocalScale.y;

            Health = cellData.Health;

            // Only the yaw is kept, since CellData stores rotation as a single y angle;
            // eulerAngles.y lies in 0 to 360, so a stored -90 reads back as 270.
            Rotation = cellData.LocalRotation.eulerAngles.y;
          
            Type = cellData.Type;
            LayerType = cellData.LayerType;

            UnitMetaType = cellData.UnitMetaType;

            ZoneIsFill = cellData.FillZone;

            ZoneDepthOutline = cellData.ZoneDepthOutline;
            ZoneWidthOutline = cellData.ZoneWidthOutline;
            ZoneNumberOfStrips = cellData.ZoneNumberOfStrips;
            ZoneNumberOfEmptyCells = cellData.ZoneNumberOfEmptyCells;

            CityPropType = cellData.CityPropType;
            BuildingType = cellData.BuildingType;
            BoundsPropType = cellData.BoundsPropType;

            RiftType = cellData.RiftType;

            SortedIndex = cellData.SortedIndex;

            DestructionValueType = cellData.DestructionValueType;
        }

        /// <summary>
        /// Restores the defaults for a new cell: 20 by 20 in x and z, 10 high, on the buildings
        /// layer. CityPropType, BuildingType, BoundsPropType and RiftType are not touched and keep
        /// their last pushed values.
        /// </summary>
        public static void ResetCellParamaters()
        {
            PositionX = 0;
            PositionZ = 0;
            PositionY = 0;

            ScaleX = 20;
            ScaleZ = 20;
            ScaleY = 10;

            Health = 0;
            Rotation = 0;
            LayerType = LayerType.Buildings;
            Type = CellType.Building;
            UnitMetaType = UnitMetaType.Monster;
            DestructionValueType = DestructionValueType.None;

            SortedIndex = 0;

            ZoneIsFill = false;
            ZoneDepthOutline = 1;
            ZoneWidthOutline = 1;
            ZoneNumberOfStrips = 4;
            ZoneNumberOfEmptyCells = 0;
        }
    }
}
