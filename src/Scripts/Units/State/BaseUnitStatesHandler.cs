using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Units.State
{
    /// <summary>
    /// Base class for all states handlers. Keeps track of the state of the parent unit.
    /// </summary>
    public abstract class BaseUnitStatesHandler : BaseUnitContainedLogicalObject
    {
        /// <summary>
        /// Called whenever a state is added or removed to/from the handled unit state container.
        /// </summary>
        /// <param name="didAdd">Whether the state was added or removed. True if added, false if removed.</param>
        /// <param name="state">The state that was added/removed.</param>
        public delegate void UnitStateChangedDelegate(bool didAdd, UnitState state);

        public event UnitStateChangedDelegate UnitStateChanged;

        private readonly List<UnitState> _unitStates = new List<UnitState>();

        protected BaseUnitStatesHandler(BaseUnit owner) : base(owner)
        {
        }

        /// <summary>
        /// This returns the live list, not a copy, so changes made through it affect the handler's
        /// state directly.
        /// </summary>
        public List<UnitState> UnitStates => _unitStates;

        public int GetActiveUnitStatesCount(Types.UnitStateType unitState)
        {
            return _unitStates.Count(state => state.Type == unitState);
        }

        protected void RaiseUnitStateChangedEvent(bool didAdd, UnitState state)
        {
            // The null check avoids an exception when no handler is subscribed, for example after
            // OnDisposed has cleared the event.
            if (UnitStateChanged == null) return;
            UnitStateChanged(didAdd, state);
        }

        protected override void OnDisposed()
        {
            // This drops every subscriber at once, so any later unsubscribe does nothing.
            UnitStateChanged = null;
        }
    }
}
