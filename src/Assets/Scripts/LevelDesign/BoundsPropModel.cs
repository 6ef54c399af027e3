using System;
using Assets.Scripts.Interfaces;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    /// <summary>
    /// A merely model to represent how a bounds prop prefab should be constructed
    /// </summary>
    public class BoundsPropModel : BaseElementModel, IResource<BoundsPropType>
    {
        [Tooltip("The type of this bounds prop model")]
        [SerializeField]
        private BoundsPropType _type;

        /// <summary>
        /// Read-only outside the inspector; lets the prefab be looked up by its BoundsPropType
        /// through IResource.
        /// </summary>
        public BoundsPropType Type
        {
            get { return _type; }
        }
    }
}
