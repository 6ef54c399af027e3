/*
 * Minion tied to one player proxy. On the server, Setup stores the owner and hands its connection
 * to NetworkConnectionDataControl, or destroys the goblin when there is no connection. OwningUnit
 * and IsOwnedByUnit both match units through their controller's OwningProxy.
 */
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Monster
{
    [RequireComponent(typeof(NetworkConnectionDataControl))]
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    public class LootGoblin : BaseMinion
    {
        private BaseUnit _owneingPlayer;
        
        public PlayerProxy OwnerPlayerProxy { get; private set; }

        public BaseUnit OwningUnit
        {
            get
            {
                if (_owneingPlayer == null)
                {
                    // Searched lazily and cached once found; while no unit matches, every read
                    // searches AllUnits again.
                    _owneingPlayer = UnitManager.AllUnits.FirstOrDefault(baseUnit => baseUnit != null && baseUnit.PlayerController != null && baseUnit.PlayerController.OwningProxy == OwnerPlayerProxy);
                }

                return _owneingPlayer;
            }
        }
        
        [Server]
        public void Setup(PlayerProxy owner)
        {
            if (owner == null || owner.connectionToClient == null)
            {
                Debug.LogErrorFormat("Loot goblin setup called for null player proxy or null connection!");
                // Without an owner and a connection the goblin cannot be set up, so it is
                // destroyed.
                Destroy(gameObject);
                return;
            }

            OwnerPlayerProxy = owner;
            GetComponent<NetworkConnectionDataControl>().Setup(false, owner.connectionToClient);
        }

        public bool IsOwnedByUnit(BaseUnit unit)
        {
            if (unit == null || unit.PlayerController == null)
            {
                return false;
            }
            
            // A null unit or a unit without a controller counts as not owned.
            return OwnerPlayerProxy == unit.PlayerController.OwningProxy;
        }
    }
}
