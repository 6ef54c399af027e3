/*
 * Base for server-driven traps spawned as networked objects. Pure clients lose the Collider, so
 * triggers fire only on the server, where entering the trigger calls the subclass's activation
 * hook and the Damageable's death calls its destruction hook. Subclasses call DestroyTrap to
 * remove the trap across the network.
 */
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    [JsonObject(MemberSerialization.OptIn)][Beebyte.Obfuscator.Skip]
    [RequireComponent(typeof(Damageable))]
    public abstract class Trap : BaseSpawnable
    {
        [Server]
        protected abstract void OnServerTrapActivated();

        [Server]
        protected abstract void OnServerTrapDestroyed();

        public override void OnStartClient()
        {
            base.OnStartClient();
            // A host is both server and client, so it keeps the Collider its server-side triggers
            // need.
            if (isServer) return;

            Destroy(GetComponent<Collider>());
        }

        private void Start()
        {
            OnStart();
        }

        protected virtual void OnStart() { }

        public override void OnStartServer()
        {
            base.OnStartServer();
            Damageable.Died += damageable =>
            {
                OnServerTrapDestroyed();
            };
        }

        [Server]
        public void OnTriggerEnter()
        {
            // On a client this only logs a warning and returns, so activation runs only on the
            // server.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.Trap::OnTriggerEnter()' called on client");
                return;
            }
            OnServerTrapActivated();
        }

        [Server]
        protected void DestroyTrap()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.Trap::DestroyTrap()' called on client");
                return;
            }
            // Deactivating first halts local triggers and visuals before the networked destroy
            // reaches clients.
            gameObject.SetActive(false);
            NetworkServer.Destroy(gameObject);
        }

        #region UNET

        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            var wrote = false;
            wrote |= base.OnSerialize(writer, forceAll);
            return wrote;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }

        #endregion
    }
}
