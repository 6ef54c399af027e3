/*
 * Lets ability effects find where to attach on this monster model. A serialized array maps ability
 * types to container transforms, and the model exposes the transform of its ground clipping plane.
 */
using System.Linq;
using Assets.Scripts.Abilities;
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Types;
using UnityEngine;
using MideRel.Extensions;
using Transform = UnityEngine.Transform;

namespace Assets.Scripts.Units
{
    public class CrawlerModel : MonsterModel
    {
        #region Properties
            
        public Transform GroundClippingPlaneTransform
        {
            get { return _groundClipingPlaneTransform; }
        }
	
        #endregion

        #region Members

        [SerializeField]
        [Tooltip("Mapping ability type to ability container")]
        private AbilityTypeToAbilityContainer[] _abilityTypeToContainers;
        
        [Tooltip("Refference to transform component of the clipping plane. Required by ability effects")]
        [SerializeField]
        private Transform _groundClipingPlaneTransform;
        
        #endregion
        
        #region Overrides

        /// <summary>
        /// Returns null when the mapping array is null or empty, or when no entry matches. If
        /// several entries share a type, the first one wins; abilityIndex is ignored.
        /// </summary>
        protected override Transform GetContainerForAbilityType(AbilityType abilityType, int abilityIndex)
        {
            if (_abilityTypeToContainers.IsNullOrEmpty())
                return null;
            var mapping = _abilityTypeToContainers.FirstOrDefault(item => item.AbilityType == abilityType);
            
            return mapping?.AbilityContainer;
        }
        
        #endregion
    }
}
