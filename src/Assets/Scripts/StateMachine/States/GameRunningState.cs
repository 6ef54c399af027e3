/*
 * Running phase of a round: the server starts the round timer, makes living monsters vulnerable
 * and initializes objectives, and clients initialize their own objectives and raise
 * RoundStartedClient. On entry the server subscribes to the objective-completed event. The first
 * completion stops the timer, makes monsters invulnerable again, unsubscribes and, one frame
 * later, switches the global state to RoundOver. Each client- or server-only method first checks
 * that the matching network side is active, logs a warning and returns if it is not.
 */
using System;
using System.Collections;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Types;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.States
{
    public class GameRunningState : BaseRunningState
    {

        /// <summary>
        /// Static, so it outlives any one state object; OnDestroy clears every subscriber.
        /// </summary>
        public static event Action RoundStartedClient;

        private Bounds _activeGameBounds;

        [Client]
        protected override void OnClientEnter()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.GameRunningState::OnClientEnter()' called on server");
                return;
            }

            Debug.Log("Game started on client");
            GameObjectiveManager.InitializeObjectives(false);
            // Raised after objectives are initialized, so listeners see this round's objectives.
            RoundStartedClient.SafeInvoke(true);
        }

        [Client]
        protected override void OnClientExit()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.GameRunningState::OnClientExit()' called on server");
                return;
            }
        }

        [Server]
        protected override void OnServerEnter()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameRunningState::OnServerEnter()' called on client");
                return;
            }
            // Subscribes before the round starts, so a completion raised during start-up is not
            // missed.
            SubscribeToServerEventListeners();
            GameStartedServer();
        }

        [Server]
        protected override void OnServerExit()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameRunningState::OnServerExit()' called on client");
                return;
            }
            // Unsubscribing again here also covers leaving the state before any objective
            // completed.
            ClearServerEventListeners();
        }

        [Server]
        private void GameStartedServer()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameRunningState::GameStartedServer()' called on client");
                return;
            }
            Debug.Log("Started game");
            RoundTimeManager.Instance.StartTimer();
            MonsterSpawnManager.Instance.SetAliveMonstersInvulnerable(false);
            GameObjectiveManager.InitializeObjectives(false);
        }

        [Server]
        private void OnObjectiveCompletedServer(UnitMetaType unitMetaType)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameRunningState::OnObjectiveCompletedServer(Assets.Scripts.Types.UnitMetaType)' called on client");
                return;
            }
            // Any completed objective ends the round, whatever unit type it reports.
            GameEndedServer();
        }

        [Server]
        private void GameEndedServer()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameRunningState::GameEndedServer()' called on client");
                return;
            }
            RoundTimeManager.Instance.StopTimer();
            MonsterSpawnManager.Instance.SetAliveMonstersInvulnerable(true);
            // Unsubscribes at once, so a second completion cannot end the round twice.
            ClearServerEventListeners();
            StartCoroutine(DelayedRoundOverState());
        }

        [Server]
        private IEnumerator DelayedRoundOverState()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Collections.IEnumerator Assets.Scripts.StateMachine.States.GameRunningState::DelayedRoundOverState()' called on client");
                yield break;
            }
            // Waits one frame, so the switch to RoundOver happens after the objective-completed
            // handler that started it has returned.
            yield return null;
            CobraStateMachine.Instance.SetGlobalState(GameStateType.RoundOver, forceState: false);
        }

        [Server]
        private void ClearServerEventListeners()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameRunningState::ClearServerEventListeners()' called on client");
                return;
            }
            GameObjectiveManager.ObjectiveCompletedServer -= OnObjectiveCompletedServer;
        }


        [Server]
        private void SubscribeToServerEventListeners()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameRunningState::SubscribeToServerEventListeners()' called on client");
                return;
            }
            GameObjectiveManager.ObjectiveCompletedServer += OnObjectiveCompletedServer;
        }

        /// <summary>
        /// Clears the static event so handlers from a destroyed state object do not stay attached;
        /// the server also drops its objective subscription.
        /// </summary>
        private void OnDestroy()
        {
            RoundStartedClient = null;
            if (WelrenexNetworkManager.IsServer)
            {
                ClearServerEventListeners();
            }
        }

    }
}
