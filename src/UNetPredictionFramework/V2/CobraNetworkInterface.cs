/*
 * Republishes the network spawn callbacks as events so other components can react without
 * subclassing. Each override runs the base logic before raising its event.
 */
namespace Assets.Scripts.Networking.V2
{
    public class CobraNetworkInterface : CobraNetworkBehaviour
    {
        public event System.Action StartClient;
        public event System.Action StartServer;
        public event System.Action StartLocalPlayer;
        public event System.Action StartClientWithLocalPlayerControllerAssigned;

        protected override void OnInternalDestroy()
        {
            // Clearing the subscribers when the object is destroyed releases its references to
            // listeners.
            StartClient = null;
            StartServer = null;
            StartLocalPlayer = null;
            StartClientWithLocalPlayerControllerAssigned = null;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            StartServer.SafeInvoke(true);
        }

        public override void OnStartClient()
        {
            // The base call can already raise StartClientWithLocalPlayerControllerAssigned when
            // the local controller exists, so that event may fire before StartClient.
            base.OnStartClient();
            StartClient.SafeInvoke(true);
        }

        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();
            StartLocalPlayer.SafeInvoke(true);
        }

        protected override void OnStartClientWithLocalPlayerControllerAssigned()
        {
            base.OnStartClientWithLocalPlayerControllerAssigned();
            StartClientWithLocalPlayerControllerAssigned.SafeInvoke(true);
        }
    }
}
