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
    // Job E25-E26 across processes: this process is a player's client; the dedicated game server is the Player started
    // as a second process with -t Server -g <port>, its internal meta endpoint pointed at this test's meta stand-in by
    // the game's api.txt override. The lobby's Battle matchmakes the player to it over loopback TCP.
    public class CrossProcessTests : LobbyTest, IDisposable
    {
        private Process _server;
        private readonly ConcurrentQueue<string> _serverLog = new ConcurrentQueue<string>();
        private readonly string _apiOverride = Path.Combine(Application.dataPath, "api.txt");

        public new void Dispose()
        {
            if (_server != null && !_server.HasExited) _server.Kill(true);
            File.Delete(_apiOverride);
            base.Dispose();
        }

        private void StartServer(int port)
        {
            Directory.CreateDirectory(Application.dataPath);
            File.WriteAllText(_apiOverride, MetaServer.Url);
            var player = Path.Combine(AppContext.BaseDirectory, "Player.dll");
            var start = new ProcessStartInfo("dotnet", $"exec \"{player}\" -t Server -g {port}")
            {
                RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            _server = Process.Start(start);
            _server.OutputDataReceived += (_, e) => { if (e.Data != null) _serverLog.Enqueue(e.Data); };
            _server.ErrorDataReceived += (_, e) => { if (e.Data != null) _serverLog.Enqueue(e.Data); };
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
        }

        private bool ServerLogged(string text) => _serverLog.Any(line => line.Contains(text));

        [Fact]
        public void PlayerMatchmadeToADedicatedServerInAnotherProcessJoinsItsRoundAndSpawnsItsUnit()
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

            PlayerStart.PressBattle();
            RunUntil(PlayerStart.IsChoosingUnit, "the unit selection on the server's round");
            Assert.Contains("v1/internal_login", MetaServer.ReceivedPaths);

            PlayerStart.PickUnit(UnitType.Soldier);
            RunUntil(() => PlayerControllerClient.Me.Unit != null, "the player's unit");
            Assert.Equal(UnitType.Soldier, PlayerControllerClient.Me.Unit.Type);
            Assert.False(NetworkServer.active); // the unit is this client's copy of the one the other process spawned
        }
    }
}
