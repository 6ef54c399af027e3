// Plain stand-in for the game's meta server (a game's server is not rebuilt): an HTTP server on 127.0.0.1 (an
// HttpStandIn) that keeps players in memory and answers every endpoint of MetaServerCommunicator and InternalMetaServerCommunicator from the
// request it gets and the player it holds. The client POSTs the JSON of a request class (PascalCase member names,
// enums as numbers, ability ids as names) to "<Url><endpoint>/"; the answer is HTTP 200 with the JSON of the response
// class: BaseResponse's "StatusCode" (StatusCodeType as a number, 0 = Ok) and "Error", plus the response's members.
// An unknown endpoint answers 404 and a body that is not JSON answers 400 (the client sees those as failed requests).
// It also serves the images of the promotional popups its logins answered (PNGs, at its own address).
using System;
using System.Collections.Generic;
using System.Linq;
using HttpStandIns;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MetaServer
{
    public partial class MetaServerStandIn : HttpStandIn<MetaServerStandIn>
    {
        private readonly object _sync = new object();
        private readonly Dictionary<string, Func<JObject, JObject>> _endpoints;

        public MetaServerStandIn(int seed = 1)
        {
            _random = new Random(seed);
            _endpoints = new Dictionary<string, Func<JObject, JObject>>
            {
                ["v2/login"] = Login,
                ["v2/update_device_token"] = UpdateDeviceToken,
                ["v1/matchmake"] = Matchmake,
                ["v1/set_name"] = SetName,
                ["v1/upgrade_item"] = UpgradeItem,
                ["v1/open_chest"] = UnlockArmyChest,
                ["v1/claim_chest"] = r => OpenArmyChest(r, false),
                ["v1/force_claim_chest"] = r => OpenArmyChest(r, true),
                ["v1/claim_free_chest"] = OpenFreeChest,
                ["v1/claim_crown_chest"] = OpenCrownChest,
                ["v1/claim_monster_chest"] = OpenMonsterChest,
                ["v2/claim_lg_chest"] = OpenLootGoblinChest,
                ["v1/get_chest_details"] = GetChestDetails,
                ["v1/reprocess_chests"] = ReprocessChests,
                ["v1/get_global_leaderboard"] = GetGlobalLeaderboard,
                ["v1/set_equipped_items"] = SetEquippedItems,
                ["v1/start_transaction"] = StartTransaction,
                ["v1/process_transaction"] = ProcessTransaction,
                ["v1/cancel_transaction"] = CancelTransaction,
                ["v1/buy_inner_package"] = r => BuyInnerPackage(r, false),
                ["v1/buy_special_offer_package"] = r => BuyInnerPackage(r, true),
                ["v1/reprocess_special_offer_packages"] = ReprocessSpecialOffers,
                ["v1/join_to_friend"] = JoinFriend,
                ["v1/squad_invite"] = InviteToSquad,
                ["v1/friend_request_message"] = RespondFriendRequest,
                ["v1/get_friends"] = GetFriends,
                ["v1/squad_message"] = HandleSquadMessage,
                ["v1/update_tutorial_phase"] = UpdateTutorialPhase,
                ["v1/internal_login"] = InternalLogin,
                ["v1/update_lg"] = UpdateLootGoblin,
                ["v1/round_start"] = RoundStart,
                ["v1/round_end"] = RoundEnd,
                ["v1/server_start"] = ServerStart,
                ["v1/player_leave"] = PlayerLeave,
                ["v1/game_session_terminate"] = GameSessionTerminate,
                ["config/preloader.json"] = PreloaderData,
                ["realtime"] = RealtimeMessages,
            };
        }

        // The game server that v1/matchmake, v1/join_to_friend and v1/squad_message send players to.
        public string GameServerAddress { get; set; } = "127.0.0.1";
        public int GameServerPort { get; set; } = 7777;

        // A login with a lower LoginRequest.GameVersion answers InvalidGameVersion.
        public int MinGameVersion { get; set; }

        // Endpoints in the order requests came in ("v2/login", ...).
        public IReadOnlyList<string> ReceivedPaths => Received.Select(r => r.Key).ToList();

        // The configuration repository the client's SharedConfiguration.ConfigurationJsonRepositoryUrl setting takes: it
        // serves the preloader data file the client reads before logging in.
        public string ConfigurationRepositoryUrl => Url + "config";

        // The realtime messaging application (ORTC) the server pushes squad messages with, on the channel "c_<player id>":
        // the client's RealtimeApplicationKey setting.
        public string RealtimeApplicationKey => "meta-stand-in";

        // Sends a RealtimeMessage to the player's channel, delivered on the engine's frame loop as the ORTC SDK delivers
        // on the main thread, and kept for the realtime clients of other processes (RealtimeMessages).
        private void PushRealtime(Player to, JObject message)
        {
            string channel = "c_" + to.PlayerId, text = message.ToString(Formatting.None);
            if (!_realtimeSent.TryGetValue(channel, out var sent)) _realtimeSent[channel] = sent = new List<string>();
            sent.Add(text);
            UnityEngine.EngineLoop.Post(() =>
            {
                if (_realtime == null)
                {
                    _realtime = new Realtime.Ortc.Api.UnityOrtcClient();
                    _realtime.Connect(RealtimeApplicationKey, "meta-server");
                }
                _realtime.Send(channel, text);
            });
        }

        private Realtime.Ortc.Api.UnityOrtcClient _realtime;
        private readonly Dictionary<string, List<string>> _realtimeSent = new Dictionary<string, List<string>>();

        // The realtime service's address for the ORTC clients of other processes (UnityOrtcClient.Service): given the
        // application key, a channel and how many of its messages the client has had ("After"; -1 at first, which counts
        // them only), it answers the channel's messages after those and the new count ("Next").
        public string RealtimeServiceUrl => Url + "realtime";

        private JObject RealtimeMessages(JObject request)
        {
            if ((string)request["Key"] != RealtimeApplicationKey) return Answer(Status.GeneralError, "Unknown application key");
            _realtimeSent.TryGetValue((string)request["Channel"] ?? string.Empty, out var sent);
            sent = sent ?? new List<string>();
            long after = (long?)request["After"] ?? -1;
            var messages = after < 0 ? new List<string>() : sent.Skip((int)after).ToList();
            return With(Answer(Status.Ok), ("Messages", new JArray(messages)), ("Next", sent.Count));
        }

        // While set, the preloader data says the game is under maintenance.
        public bool MaintenanceMode { get; set; }

        // Endpoints that answer 503 (the server in trouble for them); none unless a test adds some.
        public HashSet<string> Unavailable { get; } = new HashSet<string>();

        // The reminders the login tells the client to schedule (LoginResponse.FutureNotifications: SecondsFromNow, Title,
        // Text, EventType as a number, Number); none unless a test adds some.
        public List<object> FutureNotifications { get; } = new List<object>();

        protected override (int status, string contentType, string body) Answer(string path, string body)
        {
            string answer = Handle(path, body, out int status);
            return (status, "application/json", answer);
        }

        // A promotional popup's image (a PNG of its size) at the address a login gave it; anything else as text.
        protected override (int status, string contentType, byte[] body) AnswerBytes(string path, string body)
        {
            lock (_sync)
                if (_promotionImages.TryGetValue(path, out var size))
                    return (200, "image/png", new UnityEngine.Texture2D(size.width, size.height).EncodeToPNG());
            return base.AnswerBytes(path, body);
        }

        // Answers one request: the endpoint path without slashes and the request's JSON text.
        private string Handle(string path, string text, out int httpStatus)
        {
            httpStatus = 200;
            lock (_sync)
            {
                if (!_endpoints.TryGetValue(path, out var endpoint) && path.StartsWith("invite/"))
                    endpoint = r => FollowInvite(path.Substring("invite/".Length), r);
                if (endpoint == null)
                {
                    httpStatus = 404;
                    return "{\"error\":\"unknown endpoint " + path + "\"}";
                }

                if (Unavailable.Contains(path))
                {
                    httpStatus = 503;
                    return "{\"error\":\"unavailable\"}";
                }

                JObject request;
                try { request = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text); }
                catch (JsonException)
                {
                    httpStatus = 400;
                    return "{\"error\":\"the request is not JSON\"}";
                }

                return endpoint(request).ToString(Formatting.None);
            }
        }

        #region Test hooks

        // The store's verification of a purchase: a transaction is unpaid (refused) until a test marks it paid.
        public void MarkTransactionPaid(string transactionId)
        {
            lock (_sync)
            {
                if (!_transactions.TryGetValue(transactionId ?? string.Empty, out var transaction))
                    throw new ArgumentException("No transaction " + transactionId);
                transaction.Paid = true;
            }
        }

        // A friend request from one player to another (players by player id, public id or device id).
        public void AddFriendRequest(string fromPlayer, string toPlayer)
        {
            lock (_sync)
            {
                var from = FindPlayer(fromPlayer) ?? throw new ArgumentException("No player " + fromPlayer);
                var to = FindPlayer(toPlayer) ?? throw new ArgumentException("No player " + toPlayer);
                if (!to.FriendRequests.Contains(from.PlayerId) && !to.Friends.Contains(from.PlayerId)) to.FriendRequests.Add(from.PlayerId);
            }
        }

        public void SetBalance(string player, int cash, int gems)
        {
            lock (_sync)
            {
                var found = FindPlayer(player) ?? throw new ArgumentException("No player " + player);
                found.Cash = cash;
                found.Gems = gems;
            }
        }

        // The player as the login answers it (null when there is no such player).
        public JObject GetPlayer(string player)
        {
            lock (_sync)
            {
                var found = FindPlayer(player);
                return found == null ? null : LoginData(found);
            }
        }

        public IReadOnlyList<string> PlayerIds { get { lock (_sync) return _players.Select(p => p.PlayerId).ToList(); } }

        // The Facebook user a player logged in with (null when none).
        public string FacebookIdOf(string player) { lock (_sync) return FindPlayer(player)?.FacebookId; }

        // The game services (Play Games / Game Center) user the player's last login named (null when none).
        public string GameServicesIdOf(string player) { lock (_sync) return FindPlayer(player)?.GameServicesId; }

        // The message from HQ the player's logins carry (null: none).
        public void SetClientMessage(string player, string message)
        {
            lock (_sync) (FindPlayer(player) ?? throw new ArgumentException("No player " + player)).ClientMessage = message;
        }

        // The promotional popups the player's next login carries: PromotionalPopupData's members (enums as numbers), with
        // IapData the id of an IAP store package and a Reward's Coins and Gems the amounts it grants.
        public void SetPromotionalPopups(string player, params object[] popups)
        {
            lock (_sync) (FindPlayer(player) ?? throw new ArgumentException("No player " + player)).PromotionalPopups = popups.Select(JObject.FromObject).ToList();
        }

        // A player who logged in on another device and is in the lobby; its player id.
        public string AddPlayer(string deviceId, string name)
        {
            lock (_sync)
            {
                var player = NewPlayer(deviceId);
                player.Name = name;
                player.SessionToken = Guid.NewGuid().ToString("N");
                player.LastSeen = DateTime.UtcNow;
                return player.PlayerId;
            }
        }

        public void MakeFriends(string player, string other)
        {
            lock (_sync)
            {
                var a = FindPlayer(player) ?? throw new ArgumentException("No player " + player);
                var b = FindPlayer(other) ?? throw new ArgumentException("No player " + other);
                Befriend(a, b);
            }
        }

        // The player goes into a round: matchmade into the open game session.
        public void SendToGame(string player)
        {
            lock (_sync) MatchmakeData(FindPlayer(player) ?? throw new ArgumentException("No player " + player), null);
        }

        // When the player last met a loot goblin (the internal login's TimeSinceLastLG counts from it).
        public void SetLastLootGoblin(string player, DateTime when)
        {
            lock (_sync) (FindPlayer(player) ?? throw new ArgumentException("No player " + player)).LastLootGoblin = when;
        }

        #endregion
    }
}
