using Assets.Scripts.Player.Controller;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking.V2
{
    /// <summary>
    /// Network Behaviour which handles local player initation correctly, where before the local client's OnStartClient() happens before
    /// LocalPlayer whe also need to register events with LocalPlayerController events
    /// </summary>
    public abstract class CobraNetworkBehaviour : NetworkBehaviour
    {
        /// <summary>
        /// Local-player-dependent setup is deferred until PlayerControllerClient.Me exists,
        /// whichever of the two happens first.
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();
            if (PlayerControllerClient.Me != null)
            {
                OnStartClientWithLocalPlayerControllerAssigned();
            }
            else
            {
                PlayerControllerClient.LocalPlayerControllerAssigned += InternalLocalPlayerControllerAssignedHandler;
            }
        }

        private void InternalLocalPlayerControllerAssignedHandler()
        {
            // The handler unsubscribes itself so that setup runs only once.
            PlayerControllerClient.LocalPlayerControllerAssigned -= InternalLocalPlayerControllerAssignedHandler;
            OnStartClientWithLocalPlayerControllerAssigned();
        }

        protected void OnDestroy()
        {
            // Covers objects destroyed before a local player controller was ever assigned;
            // removing a handler that is not subscribed does nothing.
            PlayerControllerClient.LocalPlayerControllerAssigned -= InternalLocalPlayerControllerAssignedHandler;
            OnInternalDestroy();
        }
        //
        // Summary:
        //     This is invoked on clients when the server has caused this object to be spawned.
        [Client]
        protected virtual void OnStartClientWithLocalPlayerControllerAssigned()
        {
        }
        
        /// <summary>
        /// Virtual function to override to receive a callback after destroy.
        /// </summary>
        protected abstract void OnInternalDestroy();
    }
}
