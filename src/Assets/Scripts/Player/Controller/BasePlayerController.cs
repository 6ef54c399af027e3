/*
 * Shared base for the client and server player controllers. Connection and role properties are
 * forwarded to the PlayerProxy given to BindToProxy, and read as null or false until then. Awake
 * caches the sibling client and server controllers and the shared data component. The current unit
 * lives in that shared data, and AssociateUnit stores it, binds the unit's network controller back
 * to this controller, and then runs the subclass hook.
 */
using System;
using Assets.Scripts.Networking;
using Assets.Scripts.Units;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

namespace Assets.Scripts.Player.Controller
{
    /// <summary>
    /// Common controller for all player controllers (Client/Server).
    /// Can be used to manage settings that are relevant to players.
    /// </summary>
    [RequireComponent(typeof(PlayerControllerSharedData))]
    [NoNeedToSkip]
    public abstract class BasePlayerController : NetworkBehaviour, INestedProxyObject, INetworkBehaviour
    {
        /// <summary>
        /// Public field that defaults to Soldier.
        /// </summary>
        public UnitType LastUnitType = UnitType.Soldier;

        public PlayerControllerClient ClientController { get; private set; }
        public PlayerControllerServer ServerController { get; private set; }

        protected PlayerControllerSharedData SharedData { get; private set; }

        /// <summary>
        /// Static event, raised by every controller whenever its Unit is assigned, with the stored
        /// unit, which can be null.
        /// </summary>
        public static event Action<BaseUnit> UnitSet;

        public PlayerProxy OwningProxy { get; private set; }

        public new NetworkConnection connectionToClient
        {
            get
            {
                return OwningProxy == null ? null : OwningProxy.connectionToClient;
            }
        }

        public new NetworkConnection connectionToServer
        {
            get
            {
                return OwningProxy == null ? null : OwningProxy.connectionToServer;
            }
        }

        public new bool isServer
        {
            get
            {
                return OwningProxy == null ? false : OwningProxy.isServer;
            }
        }

        public new bool isClient
        {
            get
            {
                return OwningProxy == null ? false : OwningProxy.isClient;
            }
        }

        public new bool isLocalPlayer
        {
            get
            {
                return OwningProxy == null ? false : OwningProxy.isLocalPlayer;
            }
        }

        public new bool hasAuthority
        {
            get
            {
                return OwningProxy == null ? false : OwningProxy.hasAuthority;
            }
        }

        /// <summary>
        /// OwningProxy must be set before isServer is read below, because isServer is taken from
        /// the proxy.
        /// </summary>
        public void BindToProxy(PlayerProxy newOnwer)
        {
            this.OwningProxy = newOnwer;

            // On clients only the proxy reference is stored.
            if (!isServer) return;
            // Reuses an existing NetworkConnectionDataControl if one is present, so repeated binds
            // do not add duplicates.
            var networkConnectionDataControl = gameObject.GetComponent<NetworkConnectionDataControl>();
            if (networkConnectionDataControl == null)
            {
                networkConnectionDataControl = gameObject.AddComponent<NetworkConnectionDataControl>();
            }

            // A proxy without a client connection gets the server-only setup, and otherwise the
            // data control is set up with that client's connection.
            if (OwningProxy.connectionToClient == null)
            {
                networkConnectionDataControl.SetupPureServer();
            }
            else
            {
                networkConnectionDataControl.Setup(false, OwningProxy.connectionToClient);
            }
        }

        protected virtual void Awake()
        {
            ClientController = GetComponent<PlayerControllerClient>();
            ServerController = GetComponent<PlayerControllerServer>();

            SharedData = GetComponent<PlayerControllerSharedData>();
        }

        public BaseUnit Unit
        {
            get
            {
                return SharedData.Unit;
            }

            set
            {
                SharedData.Unit = value;
                // The event is raised after storing, so handlers reading SharedData.Unit see the
                // new value.
                UnitSet.SafeInvoke(SharedData.Unit);
            }
        }

        public uint UnitNetId
        {
            // Read-only here; the value is kept by PlayerControllerSharedData.
            get { return SharedData.UnitNetId; }
        }

        protected void AssociateUnit(BaseUnit unit, bool shouldSendId = false)
        {
            Unit = unit;
            // A null unit throws here, after Unit has already been set to null and UnitSet raised.
            Unit.NetworkController.BindToPlayerController(this);
            InternalUnitAssosicated(unit,shouldSendId);
        }

        protected virtual void InternalUnitAssosicated(BaseUnit unit,bool shouldSendId)
        {
            
        }

        /// <summary>
        /// The explicit interface implementation returns this component's own game object.
        /// </summary>
        GameObject INetworkBehaviour.gameObject
        {
            get
            {
                return base.gameObject;
            }
        }
    }
}
