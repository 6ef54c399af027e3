// The start: does what the Unity player does at launch, and no more. It starts the meta server, analytics and SQS
// stand-ins on free ports and points the game's settings at them, boots the game's assembly in the engine stand-in (its
// [RuntimeInitializeOnLoadMethod] methods, then the first scene: the preloader) and runs frames, printing the game's
// log, until the lobby is up (or --frames N have run).
// Every run is a new player (the stand-in starts empty), whom the game sends to the tutorial round while the tutorial
// setting is on; the Player turns it off unless given --tutorial, so the run goes from the login to the lobby.
// With -t <Server|Host|Local|Remote> (and -g <port>) the game itself reads its arguments and starts the Game scene
// in that role instead (a dedicated server: -t Server -g <port>, whose port the Player's own meta server stand-in
// matchmakes players to); the Player then runs frames until --frames have run.
// With --meta <url> the Player uses the meta server stand-in running at that address (another Player's) instead of
// starting its own, so players of several processes meet on one meta server; --device <name> makes the process another
// phone of this machine (its own device id: another player). With --battle the player, once in the
// lobby, presses Battle and picks the Soldier in the round's unit selection, then plays on until --frames have run.
// In the lobby the Player saves the name the game offers a new player and prints the player's invite link; with
// --invite <link> it follows another player's invite link (the two become friends on the meta server). From the friends
// panel, --join presses Join on a friend in a game, and --squad invites a friend to a squad and, once the friend
// accepts, presses Battle; in a round, --accept-squad accepts a friend's squad invite.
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
        string meta = null, invite = null;
        var role = Array.IndexOf(args, "-t") >= 0;
        var battle = Array.IndexOf(args, "--battle") >= 0;
        var join = Array.IndexOf(args, "--join") >= 0;
        var squad = Array.IndexOf(args, "--squad") >= 0;
        var acceptSquad = Array.IndexOf(args, "--accept-squad") >= 0;
        if (role || battle || join || squad)
            frames = int.MaxValue;
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frames" && i + 1 < args.Length)
                frames = int.Parse(args[++i]);
            else if (args[i] == "--tutorial")
                tutorial = true;
            else if (args[i] == "--meta" && i + 1 < args.Length)
                meta = args[++i];
            else if (args[i] == "--device" && i + 1 < args.Length)
                SystemInfo.SetDevice(args[++i]);
            else if (args[i] == "--invite" && i + 1 < args.Length)
                invite = args[++i];
        }

        using (var metaServer = meta != null ? new MetaServerStandIn().At(new Uri(meta).Port) : new MetaServerStandIn().Start())
        using (var analytics = new AnalyticsStandIn().Start())
        using (var sqs = new SqsStandIn().Start())
        {
            Debug.Log("Meta server stand-in at " + metaServer.Url);
            var port = Array.IndexOf(args, "-g");
            if (meta == null && port >= 0 && port + 1 < args.Length)
                metaServer.GameServerPort = int.Parse(args[port + 1]); // its matchmaking names this dedicated server
            PlayerStart.RealTime = true;
            if (meta != null)
                Realtime.Ortc.Api.UnityOrtcClient.Service = metaServer.RealtimeServiceUrl;
            PlayerStart.Configure(metaServer, tutorial);
            foreach (var product in MetaServerStandIn.IapPrices) // the app store console's prices of the game's IAP products
                UnityEngine.Purchasing.UnityPurchasing.SetProductPrice(product.Key, product.Value, "USD");
            PlayerStart.ConfigureServices(analytics, sqs);
            PlayerStart.Boot();
            if (role)
            {
                PlayerStart.RunUntil(() => false, frames);
                return 0;
            }

            var lobbyUp = PlayerStart.RunUntil(PlayerStart.IsLobbyUp, frames);
            Debug.Log(lobbyUp
                ? $"Lobby is up after {Time.frameCount} frames; player {Assets.Scripts.Networking.Meta.MetaServerWrapper.LoginResponse.PlayerId} on the meta server"
                : $"Player stopped after {Time.frameCount} frames");
            if (!lobbyUp)
                return 0;
            PlayerSocial.SaveOfferedName();
            PlayerStart.RunUntil(() => false, 10);
            Debug.Log("Invite link: " + Assets.Scripts.Networking.Meta.MetaServerWrapper.LoginResponse.Social.InviteFriendUrl);
            if (invite != null)
                PlayerSocial.FollowInvite(invite);
            if (join)
                PlayerSocial.JoinFriendInGame(frames);
            else if (squad && PlayerSocial.InviteFriendToSquad(frames))
                battle = true;
            if (battle)
                PlayerStart.PressBattle();
            if (battle || join)
                PlayerSocial.PlayOn(frames, acceptSquad);
        }

        return 0;
    }
}
