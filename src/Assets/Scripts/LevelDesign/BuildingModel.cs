using System;
using Assets.Scripts.Interfaces;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    /// <summary>
    /// A merely model to represent how a building prefab should be constructed
    /// </summary>
    public class BuildingModel : BaseElementModel, IResource<BuildingType>
    {
        [SerializeField]
        private BuildingType _type;
        
        /// <summary>
        /// The 1–50 range limits only the inspector slider; the level editor reads this value as
        /// the starting health of a new building.
        /// </summary>
        [Tooltip("The default health value for this building (used by the level editor when creating this asset)")]
        [Range(1, 50)]
        [SerializeField]
        private float _healthValue = 1f;

        /// <summary>
        /// Lets the prefab be looked up by its BuildingType through IResource.
        /// </summary>
        public BuildingType Type
        {
            get { return _type; }
        }

        public float HealthValue
        {
            get { return _healthValue; }
        }
    }
}
