/*
 * Reacts to the Buffed unit state, which the base class routes here after filtering by
 * HandledTypes. On clients it records the flag and switches the model's buffed look. On the server
 * it records the flag and reports the change to the unit that applied the buff.
 */
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Units.State;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.State
{
    /// <summary>
    /// Keeps track of the IsBuffed of a unit.
    /// </summary>
    public class BuffEffectStateHandler : BaseUnitEffectStateHandler
    {
        private readonly HashSet<UnitStateType> _handledTypes = new HashSet<UnitStateType>
        {
            UnitStateType.Buffed
        };

        public BuffEffectStateHandler(BaseUnit owner) : base(owner)
        {
        }

        protected override HashSet<UnitStateType> HandledTypes { get { return _handledTypes; } }

        protected override void OnUnitStateChangedClient(bool didAdd, UnitState state)
        {
            IsStateActive = didAdd;
            if (Owner.VisualController.BaseUnitModel != null)
            {
                Owner.VisualController.BaseUnitModel.SetBuffed(didAdd);
            }
        }

        protected override void OnUnitStateChangedServer(bool didAdd, UnitState state)
        {
            IsStateActive = didAdd;

            // AffectingUnitId names the unit that applied the buff. When no such object exists on
            // the server, nothing is reported.
            var affectingUnitObject = NetworkServer.FindLocalObject(new NetworkInstanceId(state.AffectingUnitId));
            if (affectingUnitObject != null)
            {
                affectingUnitObject.GetComponent<BaseUnit>().EventHandler.RegisterBuffActivated(Owner, didAdd);
            }
        }
    }
}
