/*
 * Bonus that restores health, scaled by the object's size.
 */
using UnityEngine;

namespace Assets.Scripts.Bonus
{
    public class HealthBonus : BaseBonus
    {
        public override BonusType Type { get {  return BonusType.Health; } }
        /// <summary>
        /// Fraction times size modifier: the default 0.2 on a modifier of 2 yields 0.4, so the
        /// result can go past the 0 to 1 range set on the field.
        /// </summary>
        public override float Amount { get { return _relativeHealAmount * SizeModifier; } }

        [Range(0f, 1f)]
        [SerializeField]
        [Tooltip("Amount of health to add to the damaging BaseUnit when it successfully destroies this damageable")]
        private float _relativeHealAmount = 0.2f;
    }
}
