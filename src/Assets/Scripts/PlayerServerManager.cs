/*
 * Keeps a server-wide registry of player controllers keyed by session token, plus a second list
 * holding only the non-bot ones, so human counts and enumeration need no filtering. RegisterPlayer
 * and UnregisterPlayer are the only writers, and they keep the two collections in step. Lookups by
 * player id scan every registered controller. All state is static, so Clear is what resets it
 * between sessions.
 */
using Assets.Scripts.Player.Controller;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Networking
{
    public static class ServerPlayerManager
    {
        /// <summary>
        /// Keyed by session token, so a token maps to at most one controller.
        /// </summary>
        private static readonly Dictionary<string, PlayerControllerServer> PlayerControllers = new Dictionary<string, PlayerControllerServer>();

        private static readonly List<PlayerControllerServer> HumanPlayers = new List<PlayerControllerServer>();

	    public static void Clear()
	    {
		    PlayerControllers.Clear();
		    HumanPlayers.Clear();
	    }

        public static int PlayerCount
        {
            get { return PlayerControllers.Count; }
        }

        public static int HumanPlayersCount
        {
            get
            {
                return HumanPlayers.Count;
            }
        }

        public static void RegisterPlayer(string sessionToken, PlayerControllerServer newPlayerController)
        {
            if (string.IsNullOrEmpty(sessionToken))
            {
                return;
            }

            // Removing any earlier entry first stops HumanPlayers from keeping a stale controller
            // when a token is reused.
            UnregisterPlayer(sessionToken);
            PlayerControllers[sessionToken] = newPlayerController;
            if (!newPlayerController.IsBot)
            {
                HumanPlayers.Add(newPlayerController);
            }
        }

        public static void UnregisterPlayer(string sessionToken)
        {
            if (string.IsNullOrEmpty(sessionToken))
            {
                return;
            }

	        PlayerControllerServer playerControllerServer;
	        if (!PlayerControllers.TryGetValue(sessionToken, out playerControllerServer))
	        {
		        return;
	        }

			PlayerControllers.Remove(sessionToken);
	        HumanPlayers.Remove(playerControllerServer);
        }

        public static bool IsPlayerRegisteredWithSessionToken(string sessionToken)
        {
            return PlayerControllers.ContainsKey(sessionToken);
        }

        public static bool IsPlayerIdAlreadyRegistered(string playerId)
        {
            return PlayerControllers.Values.Any(playerController => playerController.PlayerId == playerId);
        }

        public static PlayerControllerServer GetPlayerControllerBySessionToken(string sessionToken)
        {
            // A missing token yields null rather than the exception the dictionary indexer would
            // throw.
            if (!IsPlayerRegisteredWithSessionToken(sessionToken))
            {
                return null;
            }

            return PlayerControllers[sessionToken];
        }

        public static PlayerControllerServer GetPlayerControllerByPlayerId(string playerId)
        {
            // Returns the first match in dictionary enumeration order, or null when no controller
            // has that id.
            return PlayerControllers.Values.FirstOrDefault(playerControllerServer => playerControllerServer.PlayerId == playerId);
        }

        public static IEnumerable<PlayerControllerServer> AllPlayers => PlayerControllers.Values;

        public static IEnumerable<PlayerControllerServer> AllHumanPlayers => HumanPlayers;

        /// <summary>
        /// AllPlayers and AllHumanPlayers expose the live collections, but this copies the bots
        /// into a new list on each call.
        /// </summary>
        public static IEnumerable<PlayerControllerServer> AllBotPlayers =>
            PlayerControllers.Values.Where(playerController => playerController.IsBot).ToList();
    }
}
