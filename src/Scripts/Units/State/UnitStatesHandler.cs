/*
 * Owns the add, remove and expire operations on the unit's UnitStates list. Each change removes or
 * adds the entry first and then raises the state-changed event. Effect handlers listening to it
 * therefore see the list already updated. Overloads taking a BaseAbility and a BaseUnit reduce
 * them to an AbilityType and a net id, using None and 0 when absent. Expiry runs only on the
 * server, in Tick.
 */
namespace Assets.Scripts.Units.State
{
    using Abilities;
    using Beebyte.Obfuscator;
    using Types;

    [NoNeedToSkip]
    public class UnitStatesHandler : BaseUnitStatesHandler
    {
        public UnitStatesHandler(BaseUnit owner) : base(owner)
        {
        }

        public void Tick()
        {
            if (!Owner.isServer)
            {
                return;
            }

            // Walking backwards lets RemoveAt drop entries without shifting the ones not yet
            // checked.
            for (int i = UnitStates.Count - 1; i >= 0; i--)
            {
                var unitState = UnitStates[i];
                if (!unitState.DidEnd())
                {
                    continue;
                }

                UnitStates.RemoveAt(i);
                RaiseUnitStateChangedEvent(false, unitState);
            }
        }

        public void AddUnitState(UnitStateType type, BaseAbility affectingAbility = null,
                                 BaseUnit affectingUnit = null, float effectTime = -1)
        {
            var affectingAbilityType = affectingAbility != null ? affectingAbility.Type : AbilityType.None;
            // Uses Unity's object-to-bool conversion, so a missing or destroyed unit gives net id
            // 0.
            var unitNetId = (uint)(affectingUnit ? affectingUnit.netId.Value : 0);
            AddUnitState(type, affectingAbilityType, unitNetId, effectTime);
        }

        public void AddUnitState(UnitStateType type, AbilityType affectingAbility = AbilityType.None,
            uint affectingUnitNetId = 0, float effectTime = -1)
        {
            var unitState = new UnitState(type, affectingAbility, affectingUnitNetId, effectTime);
            UnitStates.Add(unitState);
            RaiseUnitStateChangedEvent(true, unitState);
        }

        public void RemoveUnitState(UnitStateType type, BaseAbility affectingAbility = null,
                                    BaseUnit affectingUnit = null, float effectTime = -1)
        {
            var affectingAbilityType = affectingAbility != null ? affectingAbility.Type : AbilityType.None;
            var unitNetId = (uint)(affectingUnit ? affectingUnit.netId.Value : 0);
            RemoveUnitState(type, affectingAbilityType, unitNetId);
        }

        public void RemoveUnitState(UnitStateType type, AbilityType affectingAbility = AbilityType.None,
            uint affectingUnitNetId = 0, bool ignoreAffectingUnitId = false)
        {
            // Matches on type and affecting unit id only; the ability type is not compared. Only
            // the first match is removed, so of two identical states one removal leaves one.
            var index = UnitStates.FindIndex(unitState => unitState.Type == type &&
                                                          (ignoreAffectingUnitId ||
                                                           unitState.AffectingUnitId == affectingUnitNetId));
            // Removing a state that is not present is silent and raises no event.
            if (index == -1)
            {
                return;
            }

            var unitState = UnitStates[index];
            UnitStates.RemoveAt(index);
            RaiseUnitStateChangedEvent(false, unitState);
        }

        public void RemoveAllStates()
        {
            // Takes from the front and re-reads Count on each pass. Every state gets its own
            // removal event, in list order.
            while (UnitStates.Count > 0)
            {
                var unitState = UnitStates[0];
                UnitStates.RemoveAt(0);
                RaiseUnitStateChangedEvent(false, unitState);
            }
        }

    }
}
