/*
 * Reports whether this agent stands inside the reach of the nearest enemy's ability at
 * AbilityIndex. It looks up the nearest enemy from the shared unit data and reads that enemy's
 * ability range, not this agent's own. It then compares the range with the distance between the
 * two transforms. Every early exit feeds false to Reaction.
 */
using Assets.Scripts.AI.Behaviors;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class InMonstersAbilityRangeConditional : ReactionConditional
    {
        #region public members

        public int               AbilityIndex;
        public SharedUnitData    UnitData;

        #endregion

        public override TaskStatus OnUpdate()
        {
            if (UnitData == null || UnitData.Value == null || UnitData.Value.Count == 0)
            {
                // Empty data
                return Reaction(false);
            }

            var unit = AiTools.FindNearestEnemyUnit(UnitData.Value);

            if (unit == null)
            {
                // Empty data
                return Reaction(false);
            }

            // Unsynced abilities are treated as out of range rather than read, so index lookups
            // below only run on synced data.
            if (unit.Unit.BaseUnit.Abilities.AreAbilitiesSynced() == false)
            {
                // Data is not synced. Returning false to avoid Null Pointer exceptions.
                return Reaction(false);
            }

            // For example, a range of 12 with the two units 10 apart gives true, and 12 apart also
            // gives true because the test is inclusive.
            var fireRange = global::Utils.BotUtil.GetBotAbilityRange(unit.Unit.BaseUnit.Abilities.GetAbilityByIndex(AbilityIndex));

            if (Vector3.Distance(unit.Unit.transform.position, transform.position) <= fireRange)
            {
                return Reaction(true);
            }

            return Reaction(false);
        }
    }
}
