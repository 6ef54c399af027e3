using System.Collections.Generic;
using Assets.Scripts.Types;

namespace Assets.Scripts.Units.State
{
    /// <summary>
    /// Base class for all UnitStateHandlers that handle states that directly change some value on the unit.
    /// This class keeps tack of the IsBeingAffected value for the handled unit state.
    /// </summary>
    public abstract class BaseUnitEffectStateHandler : BaseUnitContainedLogicalObject
    {
        private readonly BaseUnit _owner;

        protected BaseUnitEffectStateHandler(BaseUnit owner) : base(owner)
        {
            _owner = owner;
            // The handler subscribes in the constructor, so the owner's StatesHandler must already
            // exist when this runs.
            owner.StatesHandler.UnitStateChanged += OnUnitGeneralStateChanged;
        }

        /// <summary>
        /// Tells whether this handler considers the handled state as active.
        /// </summary>
        public bool IsStateActive { get; protected set; }

        protected abstract HashSet<UnitStateType> HandledTypes { get; }
        protected abstract void OnUnitStateChangedClient(bool didAdd, UnitState state);
        protected abstract void OnUnitStateChangedServer(bool didAdd, UnitState state);

        private void OnUnitGeneralStateChanged(bool didAdd, UnitState state)
        {
            if (!IsHandledType(state))
                return;

            // On a host both branches run, the server one first. Both set IsStateActive.
            if (Owner.isServer)
            {
                OnUnitStateChangedServer(didAdd, state);
            }

            if (Owner.isClient)
            {
                OnUnitStateChangedClient(didAdd, state);
            }
        }

        protected override void OnDisposed()
        {
            // The handler unsubscribes through the stored owner. The null check covers a
            // StatesHandler that has already been cleared.
            base.OnDisposed();
            if (_owner != null && _owner.StatesHandler != null)
                _owner.StatesHandler.UnitStateChanged -= OnUnitGeneralStateChanged;
        }

        private bool IsHandledType(UnitState state)
        {
            return HandledTypes.Contains(state.Type);
        }
    }
}
