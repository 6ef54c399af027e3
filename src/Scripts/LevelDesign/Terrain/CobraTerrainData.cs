/*
 * Serializable record of one placed terrain piece: its type, transform, layer, mesh and materials,
 * and a link to its logic component. SpawnAuthorityType decides from the type where the piece is
 * created: sidewalk and park tiles on clients only, and rift and slow tiles on both server and
 * clients. Any other type throws.
 */
using System;
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    [Serializable]
    public class CobraTerrainData
    {
        public string Name;
        public TerrainType Type;
        public Vector3 Position;
        public Quaternion Rotation;
        public LayerType Layer;
        public MeshVerticesData MeshVerticesData;

        public CobraTerrainLogic TerrainLogic;
        
        public SpawnAuthorityType SpawnAuthorityType
        {
            get
            {
                switch (Type)
                {
                    case TerrainType.Sidewalk:
                    case TerrainType.Park:
                    {
                        return SpawnAuthorityType.ClientOnly;
                    }
                    case TerrainType.Rift:
                    case TerrainType.Slow:
                    {
                        return SpawnAuthorityType.ServerAndClient;
                    }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
