/*
 * Adds gameplay colliders to a terrain tile by its type whenever Init is called. Sidewalk and park
 * tiles get nothing, rift tiles get a solid box shrunk in x and z, slow tiles get a trigger box,
 * and any other type throws. Each call adds another collider.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    public class CobraTerrainLogic : MonoBehaviour
    {
        /// <summary>
        /// Added to the default collider width and depth, so a default size of 10 by 10 becomes 8
        /// by 8 while the height is unchanged.
        /// </summary>
        private const float RIFT_TILE_COLLIDER_SCALE_OFFSET = -2f;

        [SerializeField]
        private TerrainType _type;
        
        public TerrainType Type
        {
            get { return _type; }
        }

        public void Init()
        {
            switch (_type)
            {
                case TerrainType.Sidewalk:
                case TerrainType.Park:
                {
                    break;
                }
                case TerrainType.Rift:
                {
                    var collider = gameObject.AddComponent<BoxCollider>();
                    collider.size = new Vector3(
                        collider.size.x + RIFT_TILE_COLLIDER_SCALE_OFFSET, 
                        collider.size.y, 
                        collider.size.z + RIFT_TILE_COLLIDER_SCALE_OFFSET);

                    break;
                }
                case TerrainType.Slow:
                {
                    var collider = gameObject.AddComponent<BoxCollider>();
                    collider.isTrigger = true;
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
