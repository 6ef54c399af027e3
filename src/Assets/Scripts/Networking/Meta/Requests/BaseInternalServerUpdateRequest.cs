/*
 * The base for server-sent internal requests. It snapshots server state when constructed: the
 * human player count, the current Unix timestamp and the sum of the players' arena values.
 * Constructing one outside a running server throws, so the login and player-left requests derived
 * from it can only be built on the server.
 */
using System;
using System.Linq;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using MideRel.Extensions;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class BaseInternalServerUpdateRequest : BaseInternalUserRequest {
        public long Timestamp;
        public int PlayersAmount;
        public int SumRank;

        public BaseInternalServerUpdateRequest(string sessionToken, string apiKey, string version) : base(sessionToken, apiKey, version) {
            PopulatePlayerData();
        }

        private void PopulatePlayerData() {
            // This guard runs before any ServerPlayerManager read, so building one on a client
            // fails at once instead of filling in a partial snapshot.
            if (WelrenexNetworkManager.Instance == null || !WelrenexNetworkManager.IsServer) {
                throw new Exception("Called on non-server!");
            }

            PlayersAmount = ServerPlayerManager.HumanPlayersCount;
            Timestamp = DateTimeUtil.UnixDateTimeNow.GetPosixTimestamp();
            // Adds up PlayerArena over all human players. For example, arenas 2, 3 and 5 give 10,
            // and no players give 0.
            SumRank = ServerPlayerManager.AllHumanPlayers.Sum(player => player.PlayerArena);
        }
    }
}
