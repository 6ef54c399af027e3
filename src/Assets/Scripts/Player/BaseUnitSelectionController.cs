/*
 * Base class for unit-selection components. It fetches the sibling player controller and the
 * client and server selection components in Awake. It also redirects the connection and role
 * properties to that player controller through "new" members, so both come from the same
 * NetworkConnection and flags.
 */
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Assertions;

namespace Assets.Scripts.Player
{
    public abstract class BaseUnitSelectionController : NestedProxyObject
    {
        /// <summary>
        /// Awake must run before any of the forwarding properties are read, otherwise
        /// PlayerController is null and they throw.
        /// </summary>
        protected virtual void Awake()
        {
            PlayerController = GetComponent<BasePlayerController>();
            UnitSelectionControllerClient = GetComponent<UnitSelectionControllerClient>();
            UnitSelectionControllerServer = GetComponent<UnitSelectionControllerServer>();
        }

        public BasePlayerController PlayerController { get; private set; }

        [HideInInspector]
        public bool IsSelectingMonster = false;

        protected UnitSelectionControllerClient UnitSelectionControllerClient { get; private set; }

        protected UnitSelectionControllerServer UnitSelectionControllerServer { get; private set; }

        /// <summary>
        /// Because these members hide rather than override, code holding a NestedProxyObject
        /// reference still gets the base values, not the player controller's.
        /// </summary>
        public new NetworkConnection connectionToClient
        {
            get
            {
                return PlayerController.connectionToClient;
            }
        }

        public new NetworkConnection connectionToServer
        {
            get
            {
                return PlayerController.connectionToServer;
            }
        }

        public new bool isClient
        {
            get
            {
                return PlayerController.isClient;
            }
        }

        public new bool isServer
        {
            get
            {
                return PlayerController.isServer;
            }
        }
    }
}
