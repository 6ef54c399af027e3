/*
 * Describes one active effect on a unit: its state type, the ability and unit (by net id) that
 * caused it, and when it expires on the physics clock. DidEnd compares Time.fixedTime against
 * EndTime, which UnitStatesHandler.Tick uses to expire states.
 */
namespace Assets.Scripts.Units.State
{
    using Assets.Scripts.Types;
    using Beebyte.Obfuscator;
    using UnityEngine;

    [NoNeedToSkip]
    public struct UnitState
    {
        public readonly UnitStateType Type;
        public readonly AbilityType AffectingAbility;
        public readonly uint AffectingUnitId;

        public UnitState(UnitStateType type) : this()
        {
            Type = type;
            AffectingAbility = AbilityType.None;
            AffectingUnitId = 0;
            // EndTime of -1 is at or below any fixedTime, so DidEnd is true from creation for a
            // state built with this constructor.
            EndTime = -1;
        }

        public UnitState(UnitStateType type, AbilityType affectingAbility, uint affectingUnitId,
            float endTime = 0) : this()
        {
            Type = type;
            AffectingAbility = affectingAbility;
            AffectingUnitId = affectingUnitId;


            // A zero or negative duration means the state never expires. AddUnitState's default of
            // -1 lands here.
            if (endTime <= 0)
            {
                EndTime = float.PositiveInfinity;
            }
            else
            {
                // Durations are relative; for example, with fixedTime 10 and endTime 5, EndTime
                // becomes 15 and DidEnd turns true once fixedTime reaches 15.
                EndTime = Time.fixedTime + endTime;
            }

        }

        public float EndTime { get; private set; }

#pragma warning disable 672
        public override string ToString()
#pragma warning restore 672
        {
            return
                $"Type: {Type}, AffectingAbility: {AffectingAbility}, AffectingUnitId: {AffectingUnitId}, Time: {EndTime}";
        }

        public bool DidEnd()
        {
            return Time.fixedTime >= EndTime;
        }

    }
}
