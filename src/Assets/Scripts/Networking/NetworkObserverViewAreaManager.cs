/*
 * Limits which client connections observe this networked object to players whose unit's network
 * view area contains the object's transform. On server start it registers itself as an observer
 * checker with the sibling ObserverManager and schedules a refresh. Update then asks the
 * NetworkIdentity to rebuild its observers once per configured refresh period. The two query
 * methods answer either for one connection or for every registered player view area. On clients
 * that are not also the server the component removes itself, so the periodic rebuild runs only on
 * the server.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Networking.Interfaces;
using Assets.Scripts.Player.Controller;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking
{
    [RequireComponent(typeof(ObserverManager))]
    public class NetworkObserverViewAreaManager : NetworkBehaviour, IObserverChecker
    {
        /// <summary>
        /// Time.time at which the next observer rebuild is due; for example, time 10 with a refresh
        /// rate of 0.5 gives 10.5.
        /// </summary>
        float                 _nextVisibilityCheck;
        NetworkIdentity _networkIdentity;

        void Awake()
        {
            _networkIdentity = GetComponent<NetworkIdentity>();
        }

        public override void OnStartServer()
        {
            base.OnStartServer();

            GetComponent<ObserverManager>().RegisterObserverChecker(this);
            _nextVisibilityCheck = Time.time + MonoSingleton<GlobalConfigManager>.instance.NetworkViewAreaRefreshRate;
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            if(!isServer)
            {
                // A pure client drops the component, so Update never rebuilds observers there.
                Destroy(this);
                return;
            }
        }

        void Update()
        {
            if(Time.time < _nextVisibilityCheck)
            {
                return;
            }
            
            // Passing false marks this as a rebuild of an existing observer set rather than the
            // initial one.
            _networkIdentity.RebuildObservers(false);
            _nextVisibilityCheck = Time.time + MonoSingleton<GlobalConfigManager>.instance.NetworkViewAreaRefreshRate;
        }

        public bool CanObserverSeeMe(NetworkConnection connection)
        {
            // Uses the connection's first player controller that still has a GameObject; a
            // connection without one sees nothing.
            GameObject go         = connection.playerControllers.Where(controller => controller != null && controller.gameObject != null).Select(controller => controller.gameObject).FirstOrDefault();
            if(go == null)
            {
                return false;
            }

            PlayerProxy playerProxy =go.GetComponent<PlayerProxy>();
            if(playerProxy == null)
            {
                return false;
            }

            PlayerControllerServer controller = playerProxy.ServerController;
            // A player with no unit or no view area sees nothing, so the object stays hidden from
            // that connection.
            if(controller == null || controller.Unit == null || controller.Unit.NetworkViewArea == null)
            {
                return false;
            }
            return controller.Unit.NetworkViewArea.IsObjectWithinView(transform);
        }
        
        public List<NetworkConnection> GetAllObserversWhoCanSeeMe()
        {
            List<NetworkConnection> result = new List<NetworkConnection>();
            // Walks the registered player view areas rather than the server's connections, so only
            // players with a unit, a controller and a client connection can be returned; a
            // connection is added once for each of its view areas that passes.
            foreach(PlayerNetworkViewArea playerViewArea in PlayerNetworkViewArea.PlayerNetworkViewAreas)
            {
                if(playerViewArea.Unit == null || playerViewArea.Unit.PlayerController == null || playerViewArea.Unit.PlayerController.connectionToClient == null ||
                    !playerViewArea.IsObjectWithinView(transform))
                {
                    continue;
                }
                result.Add(playerViewArea.Unit.PlayerController.connectionToClient);
            }

            return result;
        }

        void UNetVersion()
        {}

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            return false;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {}
    }
}
