/*
 * Timed unit-selection phase at the start of a round. On the server, entering the state creates a
 * new round ID and sends it to all clients, records when selection ends and shows the round-start
 * selection to all players. It then resolves a promise after the configured time, which moves the
 * game to Running if the global state is still UnitSelection. Leaving the state stops the
 * coroutines, so the timer never resolves. Clients hide the game UI on entry.
 */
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
    public class GameUnitSelectionState : BaseUnitSelectionState
    {
        /// <summary>
        /// Game-time moment when selection ends, e.g. Time.time 100 plus a 15 second selection time
        /// gives 115.
        /// </summary>
        public static float UnitSelectionUnlockTime
        {
            get;
            private set;
        }

        [Client]
        protected override void OnClientEnter()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.GameUnitSelectionState::OnClientEnter()' called on server");
                return;
            }
            GameUIManager.instance.SetActive(false);
        }

        [Server]
        protected override void OnServerEnter()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameUnitSelectionState::OnServerEnter()' called on client");
                return;
            }
            UnitSelectionPhasePromise().Done(delegate
            {
                // The state may have changed while the timer ran; in that case the completed timer
                // must not force the game back to Running.
                if (CobraStateMachine.Instance.GameState != GameStateType.UnitSelection)
                {
                    return;
                }
                CobraStateMachine.Instance.SetGlobalState(GameStateType.Running, forceState: false);
            });
        }

        protected override void OnServerExit()
        {
            // Stops the pending CompleteUnitSelectionPhase, so a state left early never resolves
            // its promise.
            StopAllCoroutines();
        }

        [Server]
        private void StartNewRound()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameUnitSelectionState::StartNewRound()' called on client");
                return;
            }
            // A new GUID's 16 bytes in Base64 give a 24-character round ID.
            string roundId = System.Convert.ToBase64String(System.Guid.NewGuid().ToByteArray());
            RoundData.SetRoundId(roundId);
            // Sends the ID just stored, so all clients hold the same round ID as the server.
            RpcUpdateRoundId(RoundData.RoundId);
        }

        [ClientRpc(channel = 4)]
        private void RpcUpdateRoundId(string roundId)
        {
            Debug.Log("Game started on client");
            RoundData.SetRoundId(roundId);
        }


        [Server]
        private IPromise UnitSelectionPhasePromise()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'RSG.IPromise Assets.Scripts.StateMachine.States.GameUnitSelectionState::UnitSelectionPhasePromise()' called on client");
                return null;
            }
            var promise = new Promise();
            Debug.Log($"Unit selection phase started, for {GlobalConfigManager.instance.InitialUnitSelectionTime} seconds");
            // The round ID is set before selection is shown to players, so this round's selections
            // happen under the new ID.
            StartNewRound();
            UnitSelectionUnlockTime = Time.time + GlobalConfigManager.instance.InitialUnitSelectionTime;
            UnitSelectionControllerServer.TryShowRoundStartUnitSelectionToAllPlayers();
            StartCoroutine(CompleteUnitSelectionPhase(GlobalConfigManager.instance.InitialUnitSelectionTime, promise));
            return promise;
        }

        [Server]
        private IEnumerator CompleteUnitSelectionPhase(float unitSelectionTime, Promise promise)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Collections.IEnumerator Assets.Scripts.StateMachine.States.GameUnitSelectionState::CompleteUnitSelectionPhase(System.Single,RSG.Promise)' called on client");
                yield break;
            }
            // Waits in game time, so the wait follows Unity's time scale.
            yield return new WaitForSeconds(unitSelectionTime);
            promise.Resolve();
        }

        [Client]
        protected override void OnClientExit()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.GameUnitSelectionState::OnClientExit()' called on server");
                return;
            }
        }
    }
}
