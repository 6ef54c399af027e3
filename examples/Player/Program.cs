// The start: does what the Unity player does at launch, and no more. It starts the meta server, analytics and SQS
// stand-ins on free ports and points the game's settings at them, boots the game's assembly in the engine stand-in (its
// [RuntimeInitializeOnLoadMethod] methods, then the first scene: the preloader) and runs frames, printing the game's
// log, until the lobby is up (or --frames N have run).
// Every run is a new player (the stand-in starts empty), whom the game sends to the tutorial round while the tutorial
// setting is on; the Player turns it off unless given --tutorial, so the run goes from the login to the lobby.
// With -t <Server|Host|Local|Remote> (and -g <port>) the game itself reads its arguments and starts the Game scene
// in that role instead (a dedicated server: -t Server -g <port>); the Player then runs frames until --frames have run.
using System;
using AnalyticsService;
using MetaServer;
using SqsService;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        var frames = 3000;
        var tutorial = false;
        var role = Array.IndexOf(args, "-t") >= 0;
        if (role)
            frames = int.MaxValue;
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frames" && i + 1 < args.Length)
                frames = int.Parse(args[++i]);
            else if (args[i] == "--tutorial")
                tutorial = true;
        }

        using (var metaServer = new MetaServerStandIn().Start())
        using (var analytics = new AnalyticsStandIn().Start())
        using (var sqs = new SqsStandIn().Start())
        {
            Debug.Log("Meta server stand-in at " + metaServer.Url);
            PlayerStart.Configure(metaServer, tutorial);
            PlayerStart.ConfigureServices(analytics, sqs);
            PlayerStart.Boot();
            if (role)
            {
                PlayerStart.RunUntil(() => false, frames);
                return 0;
            }

            var lobbyUp = PlayerStart.RunUntil(PlayerStart.IsLobbyUp, frames);
            Debug.Log(lobbyUp
                ? $"Lobby is up after {Time.frameCount} frames; player {string.Join(", ", metaServer.PlayerIds)} on the meta server"
                : $"Player stopped after {Time.frameCount} frames");
        }

        return 0;
    }
}
