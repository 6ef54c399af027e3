/*
 * Base for bonus components: subclasses supply a type and amount, and scale the amount by how
 * large this object's transform is compared with a default box size.
 */
using UnityEngine;

namespace Assets.Scripts.Bonus
{
    public abstract class BaseBonus : MonoBehaviour, IBonus
    {
        public abstract BonusType Type { get; }
        public abstract float Amount { get; }

        [SerializeField]
        private Vector2 _defaultBoxSize = new Vector2(20f, 20f);

        /// <summary>
        /// Sum of X and Z scale divided by a tenth of the default box sides, with Y ignored. With
        /// the default 20x20 box the divisor is 4, so scale (2,1,2) gives 1 and scale (4,1,4) gives
        /// 2.
        /// </summary>
        protected float SizeModifier
        {
            get 
            {
                var scale = transform.localScale;
                float buildingSize = scale.x + scale.z;
                float defaultSize = (_defaultBoxSize.x + _defaultBoxSize.y) * .1f;
                float prefabSizeModifier = buildingSize / defaultSize;
                return prefabSizeModifier;
            }
        }
    }
}
