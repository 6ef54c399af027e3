/*
 * Ties a server-spawned object to the unit that owns it and lets the owning client recognise it.
 * The server calls Bind, which stores the owner and puts the owner's network id into a SyncVar.
 * When the object starts on a client, that id is compared with the local player's unit. Only on a
 * match is Owner set on that client and OnAssignedToLocalPlayer called for subclasses.
 */
using Assets.Scripts.Player.Controller;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking {
    public class PlayerOwnedServerObject : NetworkBehaviour {
        public BaseUnit Owner { get; private set; }

        [SyncVar]
        private NetworkInstanceId _ownerIdSyncVar;

        public override void OnStartClient() {
            base.OnStartClient();

            TryToAssignToClientUnit();
        }

        [Server]
        public virtual void Bind(BaseUnit owner) {
            if(!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Networking.PlayerOwnedServerObject::Bind(BaseUnit)' called on client"); return; }
            Owner = owner;
            _ownerIdSyncVar = owner.netId;
        }

        [Client]
        private void TryToAssignToClientUnit() {
            if(!NetworkClient.active) { Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Networking.PlayerOwnedServerObject::TryToAssignToClientUnit()' called on server"); return; }
            // The check runs once, at client start, so if the local player or its unit is not
            // known yet, Owner stays unset on this client.
            if(PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null || PlayerControllerClient.Me.Unit.netId != _ownerIdSyncVar) { return; }

            Owner = PlayerControllerClient.Me.Unit;
            OnAssignedToLocalPlayer(Owner);
        }

        [Client]
        protected virtual void OnAssignedToLocalPlayer(BaseUnit owner) {
            if(!NetworkClient.active) { Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Networking.PlayerOwnedServerObject::OnAssignedToLocalPlayer(BaseUnit)' called on server"); return; }
        }
    }
}
