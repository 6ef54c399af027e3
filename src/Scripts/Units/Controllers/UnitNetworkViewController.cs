/*
 * Links a unit to a PlayerNetworkViewArea on a child object. The server initializes the area with
 * the owning unit and can move it, client-only instances remove it, and destroying the unit also
 * destroys the area's object. Awake must cache both references before the network start callbacks
 * use them.
 */
using Assets.Scripts.Networking;
using Assets.Scripts.Units.Controllers;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Controllers
{
    public class UnitNetworkViewController : NetworkBehaviour
    {
        public PlayerNetworkViewArea NetworkViewArea { get; private set; }
        public BaseUnit Owner { get; private set; }

        private void Awake()
        {
            Owner = GetComponent<BaseUnit>();
            // Searches the children, so the area has to sit under the unit; it may be null, which
            // OnStartServer and SetViewArea check for.
            NetworkViewArea = GetComponentInChildren<PlayerNetworkViewArea>();
        }

        void OnDestroy()
        {
            if (NetworkViewArea != null)
                Destroy(NetworkViewArea.gameObject);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            // A host is both client and server, so it keeps the area; only client-only instances
            // remove the component.
            if (!isServer)
                Destroy(NetworkViewArea);
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            if (NetworkViewArea)
                NetworkViewArea.Init(Owner);
        }

        public void SetViewArea(UnityEngine.Vector3 position)
        {
            if (!isServer || NetworkViewArea == null)
                return;

            NetworkViewArea.transform.position = position;
        }

        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool result = default(bool);
            return result;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }
    }
}
