/*
 * Stores the current unit and keeps its network id value in step with it, so callers can read the
 * id alone.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;

namespace Assets.Scripts.Player.Controller
{
    public class PlayerControllerSharedData : NetworkBehaviour
    {
        private BaseUnit _unit;
        public BaseUnit Unit
        {
            get{ return _unit; }
            set
            {
                _unit = value;
                // Clearing the unit resets the id to zero rather than leaving the previous unit's
                // id.
                if (_unit == null)
                {
                    UnitNetId = 0;
                }
                else
                {
                    UnitNetId = _unit.netId.Value;
                }
            }
        }

        public UInt32 UnitNetId { get; private set; }
    }
}
