using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [JsonObject(MemberSerialization.OptIn), Skip]
    public class LevitateBuffAbility : StatBuffAbility
    {
        public LevitateBuffAbility() { }

        /// <summary>
        /// Returning true skips the unit. Only non-air army units that have an AirborneHandler and
        /// are not already airborne can be levitated.
        /// </summary>
        protected override bool InternalShouldIgnoreEvaluationFunction(Transform targetToCheck, BaseUnit unit)
        {
            // don't bother trying to check certain conditions on faster tick
            return !unit.Type.IsArmyUnitType() ||
                    unit.Type.IsAirUnitType() ||
                    unit.AirborneHandler == null ||
                    unit.AirborneHandler.IsAirborne;
        }

        protected override void ActivateServerBuffLogic(BaseUnit targettedUnit)
        {
            // Levitation and the ally registration below both last BuffDuration.
            targettedUnit.AirborneHandler.SetAirborne(true, true, BuffDuration);
            
            // Register affected units to prevent spamming and buffing units over other ally levitate towers
            if (OwningBaseUnit != null)
            {
                OwningBaseUnit.EventHandler.RegisterBuffedAlly(targettedUnit, this, BuffDuration);
            }
        }
    }
}
