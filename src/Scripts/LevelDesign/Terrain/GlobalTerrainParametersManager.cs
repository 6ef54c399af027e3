using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.LevelDesign.Terrain
{
#if UNITY_EDITOR
    using UnityEditor;
#endif
    public static class GlobalTerrainParametersManager
    {
        private const string TERRAIN_PARAMETERS_FOLDER_PATH = "Assets/Resources/Themes/Shared/GameResources/Terrain/GlobalParameters/{0}.asset";
        private const string TERRAIN_PARAMETERS_RESOURCES_PATH = "Themes/Shared/GameResources/Terrain/GlobalParameters/{0}";

        static GlobalTerrainParametersManager()
        {
            _globalTerrainParametersList = new Dictionary<TerrainType, GlobalTerrainParameters>();
            SetGlobalTerrainParameters();
        }

        private static readonly Dictionary<TerrainType, GlobalTerrainParameters> _globalTerrainParametersList;

        private static void SetGlobalTerrainParameters()
        {
            foreach (TerrainType terrainType in Enum.GetValues(typeof(TerrainType)))
            {
                if (IsLegacyTerrainType(terrainType))
                {
                    continue;
                }

                var globalParams = InternalGetTerrainParametersWithType(terrainType);
                _globalTerrainParametersList.Add(terrainType, globalParams);
            }
        }

        private static GlobalTerrainParameters InternalGetTerrainParametersWithType(TerrainType type)
        {
            var terrainParameterFilePath = string.Format(TERRAIN_PARAMETERS_RESOURCES_PATH, type);
            var globalTerrainParameters = Resources.Load<GlobalTerrainParameters>(terrainParameterFilePath);

            return globalTerrainParameters;
        }

        public static GlobalTerrainParameters GetTerrainParametersWithType(TerrainType type)
        {
            return !_globalTerrainParametersList.ContainsKey(type) ? null : _globalTerrainParametersList[type];
        }

        public static bool IsLegacyTerrainType(TerrainType terrainType)
        {
            switch (terrainType)
            {                
                case TerrainType.Rift:
                case TerrainType.Slow:
                {
                    return true;
                }
                default:
                {
                    return false;
                }
            }
        }
    }
}
