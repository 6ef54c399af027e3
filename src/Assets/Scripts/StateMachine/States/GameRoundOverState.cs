using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Game.Objectives;
using MideRel.ServerComms.GameServerComms;
using StateMachine.Base;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.States
{
    /// <summary>
    /// The round is over: the winner and the players' ranks go to the meta server, its rewards to each player,
    /// the round's results to the clients, and after the round over time the next round restarts.
    /// </summary>
    public class GameRoundOverState : BaseRoundOverState
    {
        private static int kRpcRpcRoundOver;

        [Server]
        protected override void OnServerEnter()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameRoundOverState::OnServerEnter()' called on client");
                return;
            }

            var winner = GameObjectiveManager.LastSideWon;
            var didMonstersWin = winner == UnitMetaType.Monster;
            var destroyCityObjective = GameObjectiveManager.MonsterObjective as DestroyCityGameObjective;
            var monsterStars = destroyCityObjective != null ? destroyCityObjective.CurrentStep : 0;

            var rank = 1;
            var playersData = ServerPlayerManager.AllHumanPlayers
                .OrderByDescending(player => ScoreManager.Instance.GetPlayerRoundScore(player))
                .Select(player => new RoundEndPlayerData { Id = player.PlayerId, RoundRank = rank++ })
                .ToList();

            OnRoundOverServer(didMonstersWin, playersData);
            InternalMetaServerWrapper.RoundOver(winner, monsterStars, playersData,
                response => OnRoundOverResponse(winner, playersData, response));

            CallRpcRoundOver(didMonstersWin, GlobalConfigManager.instance.RoundOverTime,
                didMonstersWin ? GlobalConfigManager.instance.RoundOverDelayMonstersWon : GlobalConfigManager.instance.RoundOverDelayArmyWon);
            StartCoroutine(RestartRoundAfter(GlobalConfigManager.instance.RoundOverTime));
        }

        [Server]
        private void OnRoundOverResponse(UnitMetaType winner, List<RoundEndPlayerData> playersData, Response<RoundOverResponse> response)
        {
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                Debug.LogErrorFormat("Round Over request has failed!\n{0}\n{1}", response.ServerResponse.ResponseStatus, response.ServerResponse.ErrorMessage);
                return;
            }

            var results = response.ResponseData.PlayersData ?? new RoundOverPlayerResult[0];
            OnRoundOverResponseServer(winner, results, playersData);

            foreach (var result in results)
            {
                var player = ServerPlayerManager.GetPlayerControllerByPlayerId(result.Id);
                if (player == null || player.IsBot || player.ClientController == null || player.connectionToClient == null)
                {
                    continue;
                }

                int mutationPoints;
                if (response.ResponseData.PlayersNewMutationPointState != null &&
                    response.ResponseData.PlayersNewMutationPointState.TryGetValue(result.Id, out mutationPoints))
                {
                    player.MutationPoints = mutationPoints;
                }

                player.ClientController.CallTargetRoundOverGains(player.connectionToClient, result, player.MutationPoints);
            }
        }

        [Server]
        private IEnumerator RestartRoundAfter(float roundOverTime)
        {
            yield return new WaitForSeconds(roundOverTime);
            if (CobraStateMachine.Instance.CurrentGameState == this)
            {
                CobraStateMachine.Instance.SetGlobalState(GameStateType.RestartRound);
            }
        }

        [ClientRpc(channel = 4)]
        private void RpcRoundOver(bool didMonstersWin, float timeToNextRound, float delayScoreScreen)
        {
            var me = PlayerControllerClient.Me;
            var didMyTeamWin = me != null && me.LastUnitType.IsMonsterUnitType() == didMonstersWin;

            OnRoundOverClient(new RoundOverData
            {
                DidMonstersWin = didMonstersWin,
                DidMyTeamWin = didMyTeamWin,
                TimeToNextRound = timeToNextRound,
                DelayScoreScreen = delayScoreScreen,
            });

            if (didMonstersWin)
            {
                OnMonstersWon();
            }
            else
            {
                OnArmyWon();
            }
        }

        #region Networking
        public void CallRpcRoundOver(bool didMonstersWin, float timeToNextRound, float delayScoreScreen)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcRoundOver called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcRoundOver);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(didMonstersWin);
            networkWriter.Write(timeToNextRound);
            networkWriter.Write(delayScoreScreen);
            SendRPCInternal(networkWriter, 4, "RpcRoundOver");
        }

        protected static void InvokeRpcRpcRoundOver(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcRoundOver called on server.");
                return;
            }
            ((GameRoundOverState)obj).RpcRoundOver(reader.ReadBoolean(), reader.ReadSingle(), reader.ReadSingle());
        }

        static GameRoundOverState()
        {
            kRpcRpcRoundOver = 1471502139;
            NetworkBehaviour.RegisterRpcDelegate(typeof(GameRoundOverState), kRpcRpcRoundOver, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcRoundOver));
        }
        #endregion

        [Server]
        protected override void OnServerExit()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameRoundOverState::OnServerExit()' called on client");
                return;
            }

            StopAllCoroutines();
        }

        [Client]
        protected override void OnClientEnter()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.GameRoundOverState::OnClientEnter()' called on server");
                return;
            }
        }

        [Client]
        protected override void OnClientExit()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.GameRoundOverState::OnClientExit()' called on server");
                return;
            }
        }
    }
}
