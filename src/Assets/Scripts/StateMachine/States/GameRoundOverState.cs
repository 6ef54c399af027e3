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
using Unity;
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
        private static int kTargetRpcTargetRoundOver;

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

            var delayScoreScreen = didMonstersWin ? GlobalConfigManager.instance.RoundOverDelayMonstersWon : GlobalConfigManager.instance.RoundOverDelayArmyWon;
            foreach (var player in ServerPlayerManager.AllHumanPlayers.Where(player => player.connectionToClient != null))
            {
                CallTargetRoundOver(player.connectionToClient, CreateRoundOverData(player, didMonstersWin, GlobalConfigManager.instance.RoundOverTime, delayScoreScreen));
            }
            StartCoroutine(RestartRoundAfter(GlobalConfigManager.instance.RoundOverTime));
        }

        // The round's leaderboards (the players' and bots' round scores, from the ScoreManager's round summary) and the
        // player's own line, place on its side and totals, as the score screen reads them.
        [Server]
        private static RoundOverData CreateRoundOverData(PlayerControllerServer player, bool didMonstersWin, float timeToNextRound, float delayScoreScreen)
        {
            var scores = ScoreManager.Instance;
            var army = scores.GetArmyScoreDatas();
            var monsters = scores.GetAllMonstersData().ToList();
            var local = scores.GetPlayerScoreData(player);
            var roundTime = RoundTimeManager.Instance != null ? Time.time - RoundTimeManager.Instance.RoundStartTime : 0f;

            return new RoundOverData
            {
                TopArmyData = army.Select(data => data.PlayerScore).ToArray(),
                TopMonstersData = monsters.Select(data => data.PlayerScore).ToArray(),
                TopMonsterPlayerIds = monsters.Select(data => data.PlayerControllerServer.PlayerId).ToArray(),
                LocalData = local != null ? local.PlayerScore : default(PlayerScoreData),
                LocalPlayerRankPosition = local == null ? 0 : (local.PlayerScore.UnitType.IsMonsterUnitType() ? monsters : army).IndexOf(local) + 1,
                DidMonstersWin = didMonstersWin,
                TimeToNextRound = timeToNextRound,
                DelayScoreScreen = delayScoreScreen,
                TotalDamage = (int)scores.GetPlayerTotalDamage(player),
                TotalDamageAbsorbed = (int)scores.GetPlayerTotalDamageAbsorbed(player),
                TotalFreezeAndStunInSeconds = (int)scores.GetPlayerTotalFrozeAndStunScore(player),
                RelativeTime = roundTime > 0f ? Mathf.Clamp01(scores.GetPlayerAccumelatedPlayTime(player) / roundTime) : 0f,
                ActualRoundTime = (int)roundTime,
                AverageArmyClass = GameDirector.Instance.GetAverageArmyClass(),
                AverageMonsterClass = GameDirector.Instance.GetAverageMonsterClass(),
            };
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

        [TargetRpc(channel = 4)]
        private void TargetRoundOver(NetworkConnection connection, RoundOverData roundOverData)
        {
            var me = PlayerControllerClient.Me;
            roundOverData.DidMyTeamWin = me != null && me.LastUnitType.IsMonsterUnitType() == roundOverData.DidMonstersWin;

            OnRoundOverClient(roundOverData);

            if (roundOverData.DidMonstersWin)
            {
                OnMonstersWon();
            }
            else
            {
                OnArmyWon();
            }
        }

        #region Networking
        public void CallTargetRoundOver(NetworkConnection connection, RoundOverData roundOverData)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetRoundOver called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kTargetRpcTargetRoundOver);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            GeneratedNetworkCode._WriteRoundOverData_None(networkWriter, roundOverData);
            SendTargetRPCInternal(connection, networkWriter, 4, "TargetRoundOver");
        }

        protected static void InvokeRpcTargetRoundOver(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetRoundOver called on server.");
                return;
            }
            ((GameRoundOverState)obj).TargetRoundOver(ClientScene.readyConnection, GeneratedNetworkCode._ReadRoundOverData_None(reader));
        }

        static GameRoundOverState()
        {
            kTargetRpcTargetRoundOver = 1471502139;
            NetworkBehaviour.RegisterRpcDelegate(typeof(GameRoundOverState), kTargetRpcTargetRoundOver, new NetworkBehaviour.CmdDelegate(InvokeRpcTargetRoundOver));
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
