// The launch the Player and the tests share: the settings pointed at the meta server stand-in, the scenes registered,
// the game's assembly booted in the engine stand-in, and frames run paced in real time.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Assets.Scripts.Configurations;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using Assets.Scripts.Types;
using AnalyticsService;
using MetaServer;
using MideRel.Analytics.Configuration;
using MideRel.InfraClient.Logging;
using MideRel.InfraClient.Logging.Configuration;
using SqsService;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using MideRel.Configuration.Data.Interfaces;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class PlayerStart
{
    // A frame waits this long, so the game's request timeouts (counted in frame time) don't outrun real HTTP.
    public const int FrameMilliseconds = 10;

    // Points the settings the game reads at the meta server stand-in and turns the tutorial on or off. Both the loaded
    // ConfigurationSettings asset and StaticConfigurationManager's configurables are set (the same objects in one
    // launch; after an engine reset the asset is loaded again while the static manager keeps the first ones).
    public static void Configure(MetaServerStandIn metaServer, bool tutorialEnabled)
    {
        var sources = new IConfigurationSettingsData[] { StaticConfigurationManager.ConfigurationManager.ConfigurationSource, ConfigurationSettings.Instance.Data };
        foreach (var settings in sources.Distinct().Select(source => new ConfigurationManager(source)))
        {
            settings.GetConfiguration<ClientConfiguration>().MetaServerEndpoint = metaServer.Url;
            settings.GetConfiguration<ClientConfiguration>().TutorialEnabled = tutorialEnabled;
            settings.GetConfiguration<ClientConfiguration>().RealtimeApplicationKey = metaServer.RealtimeApplicationKey;
            settings.GetConfiguration<ClientConfiguration>().FacebookAppId = "facebook-stand-in"; // the Facebook SDK's stand-in takes any app
            settings.GetConfiguration<GameServerConfiguration>().InternalMetaServerEndpoint = metaServer.Url;
            settings.GetConfiguration<SharedConfiguration>().ConfigurationJsonRepositoryUrl = metaServer.ConfigurationRepositoryUrl;
        }
    }

    // Turns analytics and log shipping on and points them at the analytics and SQS stand-ins: events to "track" and
    // "engage", the client's error reports to the "client-logs" queue and the game server's warnings and errors to
    // "server-logs".
    public static void ConfigureServices(AnalyticsStandIn analytics, SqsStandIn sqs)
    {
        var sources = new IConfigurationSettingsData[] { StaticConfigurationManager.ConfigurationManager.ConfigurationSource, ConfigurationSettings.Instance.Data };
        foreach (var settings in sources.Distinct().Select(source => new ConfigurationManager(source)))
        {
            settings.GetConfiguration<SharedConfiguration>().AnalyticsEnabled = true;
            var analyticsSettings = settings.GetConfiguration<AnalyticsManagerConfiguration>();
            analyticsSettings.Token = "cobra";
            analyticsSettings.EventsUrl = analytics.Url + "track";
            analyticsSettings.PeopleUrl = analytics.Url + "engage";
            var logging = settings.GetConfiguration<InfraLoggingConfiguration>();
            logging.Url = sqs.Url + "client-logs";
            logging.MinLoggingLevel = LoggingLevelType.Error;
            settings.GetConfiguration<GameServerConfiguration>().LogToSqs = true;
            settings.GetConfiguration<GameServerConfiguration>().SqsLogUrl = sqs.Url + "server-logs";
            settings.GetConfiguration<GameServerConfiguration>().MinSqsLogLevel = LogSeverityLevel.Warning;
        }
    }

    // What the player does at launch on a phone: the scenes in the build, then the first one loaded.
    public static void Boot()
    {
        EngineLoop.Platform = RuntimePlatform.Android;
        PlayerScenes.Register();
        EngineLoop.Boot(typeof(PreloaderFlow).Assembly);
    }

    // Whether a frame's time is the real time since the last one (at most a third of a second, Unity's maximumDeltaTime),
    // as in the Unity player, so that processes that play together (a dedicated server and its players) share one clock.
    // Off, every frame takes EngineLoop.DeltaTime (the tests' fixed pace).
    public static bool RealTime { get; set; }

    private static readonly Stopwatch Clock = Stopwatch.StartNew();
    private static double _lastFrame;

    // Runs frames until the condition holds (true) or maxFrames have run (false).
    public static bool RunUntil(Func<bool> done, int maxFrames)
    {
        for (var i = 0; i < maxFrames; i++)
        {
            if (done() || EngineLoop.QuitRequested)
            {
                return done();
            }

            var now = Clock.Elapsed.TotalSeconds;
            if (RealTime)
            {
                EngineLoop.DeltaTime = (float)Math.Min(Math.Max(now - _lastFrame, 0.001), 1.0 / 3);
            }

            _lastFrame = now;
            EngineLoop.Frame();
            Thread.Sleep(FrameMilliseconds);
        }

        return done();
    }

    public static bool IsLoaded(int buildIndex)
    {
        return SceneManager.GetSceneByBuildIndex(buildIndex).isLoaded;
    }

    // The preloader has handed over to the lobby: the lobby scene is active and the preloader scene is gone.
    public static bool IsLobbyUp()
    {
        return SceneManager.GetActiveScene().buildIndex == Scenes.Lobby && !IsLoaded(Scenes.Preloader);
    }

    // A player's taps for a round: Battle in the lobby, then a unit with its equipped items in the round's unit selection
    // (the armory's pick).
    public static void PressBattle()
    {
        PlayerScenes.Get<UnityEngine.UI.Button>(UnityEngine.Object.FindObjectOfType<Assets.Scripts.UI.LobbyUI>(), "_playButton").onClick.Invoke();
    }

    public static bool IsChoosingUnit()
    {
        var armory = Assets.Scripts.Lobby.Armory.ArmoryUiManager.instance; // which shows the selection a frame later
        return PlayerControllerClient.Me != null && PlayerControllerClient.Me.UnitSelectionControllerClient.IsShowingUnitSelection
            && armory != null && armory.IsVisible && !armory.IsInArmory;
    }

    public static void PickUnit(UnitType type)
    {
        var armory = Assets.Scripts.Lobby.Armory.ArmoryUiManager.instance;
        armory.ArmoryUnitButtonRow.GetBaseArmoryButton(type).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        PlayerScenes.Get<UnityEngine.UI.Button>(armory, "_bigButton").onClick.Invoke();
    }
}
