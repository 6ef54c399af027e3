/*
 * Base component for level-design element models; it exposes inspector settings for layer,
 * destruction value, scaling and tiling, and reports the element's size. Size comes either from
 * the transform's world scale or from the combined renderer bounds of the object and its children,
 * depending on _useTransformScale.
 */
namespace Assets.Scripts.LevelDesign
{
    using Assets.Scripts.Types;
    using global::Types;
    using UnityEngine;

    /// <summary>
    /// Base level design element model component
    /// </summary>
    public abstract class BaseElementModel : MonoBehaviour
    {
        [Tooltip("Should we use the transform scale or the true visual model bounds when calculating the model's size")]
        [SerializeField]
        private bool _useTransformScale;
        
        [Tooltip("Determines if we expose scale handles in editor (meaning we can scale this element)")]
        [SerializeField]
        private bool _useScaleHandles;
        
        [SerializeField]
        [Tooltip("This is used by tile-able type elements (i.e: pedestrain crossing) to determine if the tile is repeatable")]
        private bool _strechable;
        
        [Tooltip("The layer type (determines y positioning) of this element")]
        [SerializeField]
        private LayerType _defaultLayer;
        
        [Tooltip("The destruction value type we wish to set for this element")]
        [SerializeField]
        private DestructionValueType _destructionValueType;
        
        public DestructionValueType DestructionValueType
        {
            get { return _destructionValueType; }
        }

        public LayerType DefaultLayer
        {
            get { return _defaultLayer; }
        }

        /// <summary>
        /// Does this element model have a scale that can be built
        /// </summary>
        public bool IsFinalModel
        {
            // Uses Unity's approximate Vector3 equality, so only a world scale of about (1,1,1)
            // counts as final.
            get { return transform.lossyScale == Vector3.one; }
        }
        
        public bool UseScaleHandles
        {
            get { return _useScaleHandles; }
        }

        public bool Strechable
        {
            get { return _strechable; }
        }

        public virtual Vector3 Size
        {
            get
            {
                // Subclasses may override; the default picks world scale or measured renderer
                // bounds.
                return _useTransformScale
                    ? transform.lossyScale
                    : ModelSize;
            }
        }
        
        public Vector3 ModelSize
        {
            get
            {
                // The seed box of size one at the pivot is always included. For example, with the
                // pivot at the origin and one renderer spanning x 4..6, y and z -1..1, the result
                // is (6.5, 2, 2), and with no renderers it is (1, 1, 1).
                var bounds = new Bounds(transform.position, Vector3.one);
                var renderers = GetComponentsInChildren<Renderer>();

                foreach (var renderer in renderers)
                {
                    bounds.Encapsulate(renderer.bounds);
                }

                return bounds.size;
            }
        }
    }
}
