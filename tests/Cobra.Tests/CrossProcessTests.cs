using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Cobra.Tests
{
    // Across processes: this process is a player's client; the dedicated game server is the Player started
    // as a second process with -t Server -g <port>, its internal meta endpoint pointed at this test's meta stand-in by
    // the game's api.txt override. The lobby's Battle matchmakes the player to it over loopback TCP.
    public class CrossProcessTests : LobbyTest, IDisposable
    {
        private Process _server, _otherPlayer;
        private readonly ConcurrentQueue<string> _serverLog = new ConcurrentQueue<string>();
        private readonly string _apiOverride = Path.Combine(Application.dataPath, "api.txt");

        public new void Dispose()
        {
            if (_server != null && !_server.HasExited) _server.Kill(true);
            if (_otherPlayer != null && !_otherPlayer.HasExited) _otherPlayer.Kill(true);
            File.Delete(_apiOverride);
            base.Dispose();
        }

        private void StartServer(int port)
        {
            Directory.CreateDirectory(Application.dataPath);
            File.WriteAllText(_apiOverride, MetaServer.Url);
            _server = StartPlayer($"-t Server -g {port}", _serverLog);
        }

        private static Process StartPlayer(string arguments, ConcurrentQueue<string> log)
        {
            var player = Path.Combine(AppContext.BaseDirectory, "Player.dll");
            var start = new ProcessStartInfo("dotnet", $"exec \"{player}\" {arguments}")
            {
                RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            var process = Process.Start(start);
            process.OutputDataReceived += (_, e) => { if (e.Data != null) log.Enqueue(e.Data); };
            process.ErrorDataReceived += (_, e) => { if (e.Data != null) log.Enqueue(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private bool ServerLogged(string text) => _serverLog.Any(line => line.Contains(text));

        // The lobby, then Battle into the round of a dedicated server started on a free port (once another player, a
        // process of its own, has started its round and the server has reached the given state).
        private void EnterServersRound(string otherPlayersState = null)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            MetaServer.GameServerPort = port;
            StartServer(port);
            EnterLobby();
            Assert.True(PlayerStart.RunUntil(() => ServerLogged("Server started, listening to connections."), 4000), "the dedicated server's start");
            Assert.Contains("v1/server_start", MetaServer.ReceivedPaths);
            if (otherPlayersState != null)
            {
                _otherPlayer = StartPlayer($"--meta {MetaServer.Url} --device other-phone --battle", new ConcurrentQueue<string>());
                Assert.True(PlayerStart.RunUntil(() => ServerLogged("Game State Changed to :" + otherPlayersState), 6000), "the other player's round in " + otherPlayersState);
            }

            PlayerStart.PressBattle();
            RunUntil(PlayerStart.IsChoosingUnit, "the unit selection on the server's round");
            Assert.Contains("v1/internal_login", MetaServer.ReceivedPaths);
        }

        [Fact]
        public void PlayerMatchmadeToADedicatedServerInAnotherProcessJoinsItsRoundAndSpawnsItsUnit()
        {
            EnterServersRound();

            PlayerStart.PickUnit(UnitType.Soldier);
            RunUntil(() => PlayerControllerClient.Me.Unit != null, "the player's unit");
            Assert.Equal(UnitType.Soldier, PlayerControllerClient.Me.Unit.Type);
            Assert.False(NetworkServer.active); // the unit is this client's copy of the one the other process spawned
            Assert.True(Assets.Scripts.Managers.SegmentManager.IsSegmentSpawned); // the city the server's RPC named
        }

        // A player who logs in while another's round picks its units (the friend who joins, the squad mate who presses
        // Battle later) gets the city from the server's login message.
        [Fact]
        public void PlayerLoggingInDuringAnotherPlayersUnitSelectionSpawnsTheRoundsCity()
        {
            EnterServersRound("UnitSelection");
            Assert.Equal(Assets.Scripts.Types.GameStateType.UnitSelection, Assets.Scripts.StateMachine.CobraStateMachine.Instance.GameState);

            RunUntil(() => Assets.Scripts.Managers.SegmentManager.IsSegmentSpawned, "the city of the round");
        }

        // On a dedicated server: a friend's squad invite reaches the player in the server's round; accepting it leaves
        // the round through the server's squad handshake (refused on a host) and joins the squad's game, where the
        // player logs in again as the friend's squad mate: the old round's leave doesn't end the squad.
        [Fact]
        public void SquadInviteAcceptedInADedicatedServersRoundLeavesItForTheSquadsGame()
        {
            EnterServersRound();
            var me = SystemInfo.deviceUniqueIdentifier;
            var friend = MetaServer.AddPlayer("friend-device", "Buddy");
            MetaServer.MakeFriends(friend, me);

            AsPlayer(friend, "v1/squad_invite", new Newtonsoft.Json.Linq.JObject { ["PublicId"] = (string)MetaServer.GetPlayer(me)["PublicId"] });
            var popup = Field<InGameSquadInvitePopup>(MonoSingleton<GameUIManager>.instance, "_inGameSquadInvitePopup");
            RunUntil(() => Field<bool>(popup, "_isActive"), "the squad invite popup");
            Field<UnityEngine.UI.Button[]>(popup, "_buttons")[0].onClick.Invoke(); // accept

            RunUntil(() => MetaServer.ReceivedPaths.Count(p => p == "v1/internal_login") == 2 && MetaServer.ReceivedPaths.Contains("v1/player_leave"), "the login to the squad's game");
            Assert.True(ServerLogged("Received request from player to leave for squad"));
            Assert.Equal(1, (int)AsPlayer(friend, "v1/get_friends", new Newtonsoft.Json.Linq.JObject())["Friends"].Single()["Status"]); // in a squad
        }
    }
}
