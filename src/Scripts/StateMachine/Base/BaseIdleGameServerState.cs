/*
 * Defines the networked game state base used by the state machine, plus one concrete state type.
 * OnEnter and OnExit check the network manager's server and client flags separately. A host, which
 * is both, runs the server hook first and then the client hook, while a dedicated server or a pure
 * client runs only its own side.
 */
using Assets.Scripts.StateMachine.Interfaces;
using Assets.Scripts.Types;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Base
{
    public abstract class BaseIdleGameServerState : BaseNetworkedGameState
    {
        /// <summary>
        /// Fixes the state type to IdleGameServer for every subclass.
        /// </summary>
        public override GameStateType GameStateType
        {
            get { return GameStateType.IdleGameServer; }
        }
    }

    public abstract class BaseNetworkedGameState : NetworkBehaviour, IState
    {
        public abstract GameStateType GameStateType { get; }

#region IState
        [Server]
        protected abstract void OnServerEnter();

        [Server]
        protected abstract void OnServerExit();

        [Client]
        protected abstract void OnClientEnter();

        [Client]
        protected abstract void OnClientExit();

        public void OnEnter()
        {
            if (WelrenexNetworkManager.IsServer)
            {
                OnServerEnter();
            }
            if (WelrenexNetworkManager.IsClient)
            {
                OnClientEnter();
            }
        }

        public void OnExit()
        {
            if (WelrenexNetworkManager.IsServer)
            {
                OnServerExit();
            }
            if (WelrenexNetworkManager.IsClient)
            {
                OnClientExit();
            }
        }
#endregion
    }
}
