/*
 * Bonus that grants score, scaled by the object's size.
 */
using UnityEngine;

namespace Assets.Scripts.Bonus
{
    public class ScoreBonus : BaseBonus
    {
        public override BonusType Type { get { return BonusType.Score; } }
        /// <summary>
        /// The default 10 points becomes 20 when SizeModifier is 2 and 5 when it is 0.5.
        /// </summary>
        public override float Amount { get { return _scoreAmount * SizeModifier; } }

        [Tooltip("Amount of score to add to the damaging BaseUnit when it successfully destroies this damageable")]
        [SerializeField]
        private float _scoreAmount = 10.0f;
    }
}
