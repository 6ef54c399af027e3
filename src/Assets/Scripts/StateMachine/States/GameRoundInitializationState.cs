/*
 * Server side of a new round's setup, which asks the meta server for updated mutation points and
 * then advances the global state. OnServerEnter seeds the random generator, sets up monster
 * selections and sorts every player's ID into monster or other lists before reporting the round
 * start. RoundStartedCallback maps the returned points back onto player controllers and tells each
 * ready human client the result through a target RPC. It then advances the global state.
 * OnClientEnter flags the local player's first spawn and counts the round for the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MideRel.ServerComms.GameServerComms;

using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.StateMachine.States;
using Assets.Scripts.Types;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.States
{
    public class GameRoundInitializationState : BaseRoundInitializationState
    {
        /// <summary>
        /// Marks bot entries in the round-start lists; RoundStartedCallback checks it to turn a bot
        /// entry back into its plain player ID.
        /// </summary>
        private const string ROUND_START_BOT_PREFIX = "b_";

        protected override void OnServerEnter()
        {
            DateTime now = DateTime.Now;
            // Seeds Unity's generator from the clock's tick count cast to int, so each round seeds
            // it with a new value before monster selection.
            UnityEngine.Random.InitState((int)now.Ticks);

            MonsterSpawnManager.Instance.SetupMonsterSelections(MonsterSpawnManager.Instance.MonsterAmount, ServerPlayerManager.AllPlayers.ToList());

            var chosenMonsters = new List<string>();
            var otherPlayers = new List<string>();
            foreach (var player in ServerPlayerManager.AllPlayers)
            {
                // Set for every player so the first spawn of this round can be handled differently
                // from later respawns.
                player.IsFirstSpawnInRound = true;
                var playerId = player.PlayerId;
                if (player.IsBot)
                {
                    // A bot's ID carries its current mutation points, e.g. 12 points and ID "x1"
                    // give "b_12_x1".
                    playerId = $"{ROUND_START_BOT_PREFIX}{player.MutationPoints}_{playerId}";
                }
                // Each player goes into exactly one of the two lists, depending on whether their
                // selection controller is choosing a monster.
                if (player.UnitSelectionControllerServer.IsSelectingMonster)
                {
                    chosenMonsters.Add(playerId);
                }
                else
                {
                    otherPlayers.Add(playerId);
                }
            }
            // The result arrives later in RoundStartedCallback; this state does not advance until
            // then.
            InternalMetaServerWrapper.RoundStarted(MapSelectionManager.CurrentMapId, chosenMonsters, otherPlayers, RoundStartedCallback);
        }

        /// <summary>
        /// This callback sets each players MP that was returned in the response from the META server
        /// </summary>
        private void RoundStartedCallback(Response<RoundStartedResponse> response)
        {
            var playerNewMpStateList = new List<MutationPointState>();
            List<string> monsterNames = new List<string>();

            // Both the transport response and its payload must report success; on failure no
            // points change, but clients are still messaged with their current points and the
            // state still advances.
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                Debug.LogWarning("Failed to communicate monster changes to meta server!\n" + response);
            }
            else
            {
                foreach (var kvp in response.ResponseData.PlayersNewMutationPointState)
                {
                    var playerId = kvp.Key;
                    if (playerId.StartsWith(ROUND_START_BOT_PREFIX))
                    {
                        // Takes the third '_'-separated part, e.g. "b_12_x1" splits into "b",
                        // "12", "x1" and gives "x1".
                        playerId = playerId.Split('_')[2];
                    }
                    var playerController = ServerPlayerManager.GetPlayerControllerByPlayerId(playerId);

                    // An entry with no matching controller is logged with its raw key and skipped;
                    // the other entries are still applied.
                    if (playerController == null)
                    {
                        Debug.LogErrorFormat("Could not find player to update mutation points, ID: {0}", kvp.Key);
                        continue;
                    }

                    playerController.MutationPoints = kvp.Value;
                    playerNewMpStateList.Add(new MutationPointState(playerController.PlayerName, playerController.MutationPoints));

                    if (playerController.UnitSelectionControllerServer.IsSelectingMonster)
                    {
                        monsterNames.Add(playerController.PlayerName);
                    }
                }
            }

            // Bots have no client to notify, and a missing or not-ready connection cannot receive
            // the target RPC, so those players are skipped.
            foreach (var player in ServerPlayerManager.AllPlayers)
            {
                if (player.IsBot)
                {
                    continue;
                }

                if (player.connectionToClient == null || !player.connectionToClient.isReady)
                {
                    continue;
                }

                TargetSendNewMutationPointState(player.connectionToClient, player.MutationPoints, player.UnitSelectionControllerServer.IsSelectingMonster, monsterNames.ToArray(), playerNewMpStateList.ToArray());
            }

            // With no human players there is nobody to make selections, so the round skips unit
            // selection and goes straight to Running.
            var nextState = ServerPlayerManager.HumanPlayersCount > 0 ? GameStateType.UnitSelection : GameStateType.Running;
            CobraStateMachine.Instance.SetGlobalState(nextState, forceState: false);
        }

        /// <summary>
        /// One name and points pair for the per-player list sent to clients in the RPC.
        /// </summary>
        private struct MutationPointState
        {
            public string Name;
            public int Points;

            public MutationPointState(string name, int points)
            {
                Name = name;
                Points = points;
            }
        }

        /// <summary>
        /// Runs only on the client behind the given connection, where it logs that player's points,
        /// monster status, the chosen monsters and every updated total.
        /// </summary>
        [TargetRpc(channel = 4)]
        private void TargetSendNewMutationPointState(NetworkConnection connection, int playerMutationPoints, bool isPlayerMonster, string[] chosenMonsterNames, MutationPointState[] newMutationPointState)
        {
            var logString = new System.Text.StringBuilder();
            logString.AppendFormat("My points: {0} I'm a monster: {1}", playerMutationPoints, isPlayerMonster);
            for (int i = 0; i < chosenMonsterNames.Length; i++)
            {
                logString.AppendFormat("\nMonster {0}: {1}", i + 1, chosenMonsterNames[i]);
            }

            foreach (var player in newMutationPointState)
            {
                logString.AppendFormat("\n{0}: {1}", player.Name, player.Points);
            }

            Debug.Log(logString.ToString());
        }

        protected override void OnServerExit()
        {

        }

        protected override void OnClientEnter()
        {
            if (PlayerControllerClient.Me != null)
            {
                // Me may not exist yet on this client, so the first-spawn flag is set only when it
                // does.
                PlayerControllerClient.Me.IsFirstSpawnInRound = true;
            }

            // Counted once per client entry into this state, so it tracks how many rounds this
            // client has seen in its session.
            ClientSessionManager.TotalRoundsInSession++;
        }

        protected override void OnClientExit()
        {
        }
    }
}
