/*
 * Succeeds when any entry in the shared unit data lies within a fixed fire range and strictly
 * beyond MinimumRange. The range is chosen once at awake and is not recomputed later.
 */
using Assets.Scripts.AI.Behaviors;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Assets.Scripts.Weapons;
using BotUtil = Utils.BotUtil;

namespace Assets.Scripts.AI.Behaviors
{
    public class IsEnemyInRange : ReactionConditional
    {
        #region public members

        public SharedInt        AbilityIndex;
        public SharedUnitData   UnitData;
        public SharedFloat      MinimumRange;

        #endregion

        private float _fireRange;

        public override void OnAwake()
        {
            base.OnAwake();
            // In artillery mode the range is the artillery weapon's blast radius; otherwise it is
            // the bot range of the ability at AbilityIndex, looked up through _unit, which the
            // base awake sets.
            _fireRange = _unit.ArtilleryController.IsArtilleryMode ? (_unit.Abilities.GetAbility<ArtilleryProjectileWeapon>(false)).BlastRadius : BotUtil.GetBotAbilityRange(_unit.Abilities.GetAbilityByIndex(AbilityIndex.Value));
        }

        public override TaskStatus OnUpdate()
        {
            if (UnitData.Value.Count == 0)
            {
                return Reaction(false);
            }

            // With a range of 10 and a minimum of 3, an entry at 3 fails, 7 passes, and 10 passes
            // because the upper bound is inclusive.
            for (var i = 0; i < UnitData.Value.Count; i++)
            {
                if (UnitData.Value[i].Distance <= _fireRange
                    && UnitData.Value[i].Distance > MinimumRange.Value)
                {
                    return Reaction(true);
                }
            }

            return Reaction(false);
        }
    }
}
