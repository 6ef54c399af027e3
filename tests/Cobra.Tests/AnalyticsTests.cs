using System.Linq;
using Assets.Scripts.Analytics;
using Assets.Scripts.Analytics.Events;
using Assets.Scripts.Analytics.Events.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Units;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using UnityEngine;
using MideRel.Analytics.Configuration;
using Xunit;

namespace Cobra.Tests
{
    // The client's and the game server's analytics events, sent to the analytics service stand-in.
    public class AnalyticsTests : LaunchTest
    {
        [Fact]
        public void TheStartSendsThePreloaderFunnelAndTheLobbyEntry()
        {
            Launch();
            RunUntil(() => Steps().Contains("PreloaderDone") && Analytics.EventNamesAt("track").Contains("Lobby_Enter"), "the lobby's analytics");

            Assert.Equal(new[] { "GameStart", "LoadPreloaderData", "LoggingIn", "LogInSuccess", "LoadingLobbyScene", "PreloaderDone" }, Steps());
            var lobbyEnter = Analytics.EventsAt("track").Single(e => (string)e["event"] == "Lobby_Enter")["properties"];
            Assert.Equal(PlayerMetaStateClientManager.PublicId, (string)lobbyEnter["distinct_id"]);
            Assert.Equal("cobra", (string)lobbyEnter["token"]);
        }

        // The login asks AppsFlyer for the install's conversion data; when it comes, the player's attribution is
        // kept and sent to analytics.
        [Fact]
        public void TheLoginRequestsAttributionAndSendsTheConversionToAnalytics()
        {
            AppsFlyer.TestReset();
            Launch();
            RunUntil(() => PlayerStart.IsLobbyUp() && AppsFlyer.TestConversionDataCallback != null, "the attribution request");
            Assert.False(AppsFlyer.TestCollectIMEI);

            const string conversion = "{\"af_status\":\"Non-organic\",\"media_source\":\"ads\"}";
            Assert.True(AppsFlyer.TestRaiseConversionData(conversion));
            RunUntil(() => Analytics.EventNamesAt("track").Contains("Player_Attribution"), "the attribution event");

            Assert.Equal(conversion, PlayerMetaStateClientManager.AttributionData);
            var attribution = Analytics.EventsAt("track").Single(e => (string)e["event"] == "Player_Attribution")["properties"];
            Assert.Equal(conversion, (string)attribution["AttributionData"]);
        }

        // An AppsFlyer error keeps no attribution and sends no attribution event; the client reports the error.
        [Fact]
        public void AnAttributionErrorIsReportedAndNotSentAsAttribution()
        {
            AppsFlyer.TestReset();
            Launch();
            RunUntil(() => PlayerStart.IsLobbyUp() && AppsFlyer.TestConversionDataCallback != null, "the attribution request");
            var attributionBefore = PlayerMetaStateClientManager.AttributionData;

            Assert.True(AppsFlyer.TestRaiseConversionDataError("network timeout"));
            RunUntil(() => Sqs.MessagesIn("client-logs").Any(m => m.Body.Contains("Appsflyer returned an error")), "the error report");

            Assert.Equal(attributionBefore, PlayerMetaStateClientManager.AttributionData);
            Assert.DoesNotContain("Player_Attribution", Analytics.EventNamesAt("track"));
        }

        // What runs without a round: the game server's analytics start as its idle state starts them; the round's
        // heatmap goes out as one event when the round ends (winner, deaths with their places) and starts over empty.
        [Fact]
        public void TheServersHeatmapSendsTheRoundsDeathsOnceAtTheRoundsEnd()
        {
            Launch();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");
            ServerAnalyticsManager.Init();
            var deathPlace = new GameObject("Died here").transform;
            deathPlace.position = new Vector3(3f, 0f, 4f);

            HeatmapManager.Instance.CollectDeathData(deathPlace, UnitType.Soldier);
            HeatmapManager.Instance.SendAllData(didMonstersWin: true);
            HeatmapManager.Instance.SendAllData(didMonstersWin: false);
            RunUntil(() => Analytics.EventNamesAt("track").Contains("Heatmap_Round"), "the heatmap event");
            EngineLoop.RunFrames(10);

            var heatmap = Analytics.EventsAt("track").Single(e => (string)e["event"] == "Heatmap_Round")["properties"];
            Assert.Equal("Monster", (string)heatmap["WinningTeam"]);
            var death = Newtonsoft.Json.Linq.JArray.Parse((string)heatmap["Deaths"]).Single();
            Assert.Equal("Soldier", (string)death["UnitType"]);
            Assert.Equal(new[] { 3f, 4f }, death["Position"].Select(v => (float)v));
        }

        // In a round: the host's idle state starts the game server's analytics; the round's start and, when the army
        // has killed every monster (the debug panel's kill), its end with the winner go to the analytics service,
        // followed by the round's heatmap, which follows the logged-in player's unit under its public id and no bot's.
        [Fact]
        public void TheHostsRoundSendsItsStartAndItsEndToAnalytics()
        {
            StaticConfigurationManager.SharedConfiguration.DebugMode = true;
            try
            {
                StartHost();
                PlayAs(UnitType.Soldier);
                RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running, "the running round");
                PlayerControllerClient.Me.OwningProxy.CallCmdForceKillMonsters();
                RunUntil(() => Analytics.EventNamesAt("track").Contains("Heatmap_Round"), "the round's heatmap");
                var heatmap = Analytics.EventsAt("track").Single(e => (string)e["event"] == "Heatmap_Round")["properties"];
                Assert.Equal(new[] { PlayerMetaStateClientManager.PublicId }, Newtonsoft.Json.Linq.JArray.Parse((string)heatmap["Units"]).Select(unit => (string)unit["PlayerId"]));

                // Each event goes out in a request of its own, so they may arrive in either order.
                var events = Analytics.EventsAt("track").Where(e => ((string)e["event"]).StartsWith("Server_Round")).ToList();
                var start = Assert.Single(events, e => (string)e["event"] == "Server_Round_Start");
                var end = Assert.Single(events, e => (string)e["event"] == "Server_Round_End");
                Assert.Equal(2, events.Count);
                Assert.Equal(1, (int)start["properties"]["ArmyPlayersInRound"] + (int)start["properties"]["MonsterPlayersInRound"]);
                Assert.Equal("Army", (string)end["properties"]["WinningTeam"]);
            }
            finally
            {
                StaticConfigurationManager.SharedConfiguration.DebugMode = false;
            }
        }

        // The preloader's steps as the analytics service got them, in the order the client numbered them.
        private static string[] Steps() => Analytics.EventsAt("track").Where(e => (string)e["event"] == "Preloader_Flow")
            .OrderBy(e => (float)e["properties"]["SinceStart"]).Select(e => (string)e["properties"]["PreloaderStepType"]).ToArray();

        // Events logged as pending wait for SubmitAllPendingEvents and then go out one request each; a configuration
        // without a people address sends player data to the events address, one without an events address makes none.
        [Fact]
        public void PendingEventsWaitForTheBatchAndPeopleDataFallsBackToTheEventsAddress()
        {
            Launch();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");
            Assert.Null(CobraAnalyticsManagerInitialiser.InstantiateAnalyticsManager(new AnalyticsManagerConfiguration { Token = "t" }));
            var manager = CobraAnalyticsManagerInitialiser.InstantiateAnalyticsManager(
                new AnalyticsManagerConfiguration { Token = "t", EventsUrl = Analytics.Url + "batch" });

            manager.LogEvent(new EnterLobbyEvent("first"));
            manager.LogEvent(new EnterLobbyEvent("second"));
            manager.LogImmediateEvent(new CobraPlayerAddEvent("p1") { LoginCount = 1 });
            RunUntil(() => Analytics.EventsAt("batch").Count == 1, "the immediate event");
            Assert.Equal("p1", (string)Analytics.EventsAt("batch")[0]["$distinct_id"]);

            manager.SubmitAllPendingEvents();
            RunUntil(() => Analytics.EventsAt("batch").Count == 3, "the batch");
            Assert.Equal(new[] { "first", "second" }, Analytics.EventsAt("batch").Skip(1).Select(e => (string)e["properties"]["distinct_id"]).OrderBy(n => n));
        }
    }
}
