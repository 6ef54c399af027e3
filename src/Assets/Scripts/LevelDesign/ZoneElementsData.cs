using Types;
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Scripts.LevelDesign
{
#if UNITY_EDITOR
    using UnityEditor;
#endif
    public class ZoneElementsDataObject : ScriptableObject
    {
        private const string ZONE_ELEMENTS_DATH_RESOURCES_PATH = "Themes/{0}/GameResources/ZoneElementsData/{1}";

        public GameObject LogicGameobject;
        public List<ZoneElement> ZoneElements;

        /// <returns>Tries to get the ZoneElementsDataObject regarding the CellType enum</returns>
        public static ZoneElementsDataObject GetZoneElementsDataObjectWithType(CellType type, ThemeType themeType)
        {
            var cellSizesFilePath = string.Format(ZONE_ELEMENTS_DATH_RESOURCES_PATH, themeType, type);
            var zoneElementsDataObject = Resources.Load(cellSizesFilePath) as ZoneElementsDataObject;

            if (zoneElementsDataObject == null)
            {
                Debug.LogErrorFormat("Tried to Get CellSizes object for type {0}, but no such object exists", type);
            }

            return zoneElementsDataObject;
        }
    }

}
