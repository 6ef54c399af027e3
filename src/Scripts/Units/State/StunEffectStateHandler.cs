/*
 * Tracks the Stunned unit state. Both server and client mirror whether the last change added or
 * removed the state in IsStateActive. Only the client also turns the model's stun effect on or
 * off.
 */
namespace Assets.Scripts.Units.State
{
    using System.Collections.Generic;
    using Assets.Scripts.Types;

    public class StunEffectStateHandler : BaseUnitEffectStateHandler
    {
        private readonly HashSet<UnitStateType> _handledTypes = new HashSet<UnitStateType> {UnitStateType.Stunned};

        public StunEffectStateHandler(BaseUnit owner) : base(owner)
        {
        }

        protected override HashSet<UnitStateType> HandledTypes => _handledTypes;

        protected override void OnUnitStateChangedClient(bool didAdd, UnitState state)
        {
            // Set straight from the latest change without counting remaining Stunned states, so
            // any removal turns the effect off.
            IsStateActive = didAdd;
            if (Owner.VisualController.BaseUnitModel != null)
            {
                Owner.VisualController.BaseUnitModel.SetStunEffect(didAdd);
            }
        }

        protected override void OnUnitStateChangedServer(bool didAdd, UnitState state)
        {
            IsStateActive = didAdd;
        }
    }
}
