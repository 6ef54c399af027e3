using System;
using Assets.Scripts.Interfaces;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    /// <summary>
    /// A merely model to represent how a rift prefab should be constructed
    /// </summary>
    public class RiftModel : BaseElementModel, IResource<RiftType>
    {
        [Tooltip("The cell type of this model")]
        [SerializeField]
        private RiftType _type;
        
        /// <summary>
        /// Read-only outside the inspector; lets the rift prefab be looked up by its RiftType
        /// through IResource.
        /// </summary>
        public RiftType Type
        {
            get { return _type; }
        }
    }
}
