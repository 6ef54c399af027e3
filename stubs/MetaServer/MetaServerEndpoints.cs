// Plain stand-in for the game's meta server: one method per endpoint, each computing its answer from the request and
// the player it holds (found by the request's SessionToken; internal calls by PlayerId or GameSessionId).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MetaServer
{
    public partial class MetaServerStandIn
    {
        // Runs an endpoint for the request's player, or answers InvalidSession.
        private JObject ForPlayer(JObject request, Func<Player, JObject> answer)
        {
            var player = BySession(request);
            if (player == null) return Answer(Status.InvalidSession, "Unknown session token");
            player.LastSeen = DateTime.UtcNow;
            return answer(player);
        }

        private static JObject With(JObject answer, params (string Name, JToken Value)[] members)
        {
            foreach (var member in members) answer[member.Name] = member.Value;
            return answer;
        }

        private static JObject With(JObject answer, JObject members)
        {
            foreach (var member in members.Properties()) answer[member.Name] = member.Value;
            return answer;
        }

        #region Login and player

        private JObject Login(JObject request)
        {
            if ((int?)request["GameVersion"] < MinGameVersion) return Answer(Status.InvalidGameVersion, "Game version is too old");

            string deviceId = null, facebookId = null, gameServicesId = null;
            foreach (var externalId in request["ExternalIds"] as JArray ?? new JArray())
            {
                string type = (string)externalId["Type"], id = (string)externalId["Id"];
                if (type == "0" || type == "UDID" || type == "Device") deviceId = id;
                else if (type == "2" || type == "FBID" || type == "Facebook") facebookId = id;
                else if (type == "1" || type == "GDID" || type == "Twitter") gameServicesId = id;
            }
            if (string.IsNullOrEmpty(deviceId) && string.IsNullOrEmpty(facebookId)) return Answer(Status.GeneralError, "No device or Facebook id");

            var player = (facebookId == null ? null : _players.FirstOrDefault(p => p.FacebookId == facebookId))
                         ?? (deviceId == null ? null : _players.FirstOrDefault(p => p.DeviceId == deviceId))
                         ?? NewPlayer(deviceId);
            if (facebookId != null) player.FacebookId = facebookId;
            player.GameServicesId = gameServicesId;
            player.SessionToken = Guid.NewGuid().ToString("N");
            player.DeviceToken = (string)request["DeviceToken"] ?? player.DeviceToken;
            player.LastSeen = DateTime.UtcNow;
            player.GameSessionId = null;

            var popups = PromotionalPopups(player);
            var answer = LoginData(player);
            answer["PromotionalPopups"] = popups;
            player.IsFirstLogin = false;
            player.PendingArena = 0;
            return answer;
        }

        private JObject UpdateDeviceToken(JObject request) => ForPlayer(request, p =>
        {
            p.DeviceToken = (string)request["DeviceToken"];
            return Answer(Status.Ok);
        });

        private JObject SetName(JObject request) => ForPlayer(request, p =>
        {
            string name = ((string)request["Name"] ?? string.Empty).Trim();
            if (name.Length < 3 || name.Length > 20 || !name.All(c => char.IsLetterOrDigit(c) || c == ' ' || c == '_'))
                return Answer(Status.InvalidName, "A name has 3 to 20 letters, digits, spaces or underscores");
            p.Name = name;
            return Answer(Status.Ok);
        });

        private JObject UpgradeItem(JObject request) => ForPlayer(request, p =>
        {
            var item = p.Item((string)request["ItemId"]);
            if (item == null) return Answer(Status.ArmyItemNotFound, "The player has no such item");
            if (item.Level >= MaxItemLevel) return Answer(Status.CannotLevelUp, "The item is at its max level");

            int cards = 10 * item.Level, price = 100 * item.Level;
            var missing = new JObject { ["Amount"] = Math.Max(0, cards - item.Amount), ["Cash"] = Math.Max(0, price - p.Cash) };
            if (item.Amount < cards) return With(Answer(Status.InsufficientAmountForLevelUp, "Not enough cards"), ("MissingResources", missing));
            if (p.Cash < price) return With(Answer(Status.InsufficientCashForLevelUp, "Not enough coins"), ("MissingResources", missing));

            item.Amount -= cards;
            p.Cash -= price;
            item.Level++;
            return With(Answer(Status.Ok), ("Id", item.Id), ("CurrentLevel", item.Level), ("CurrentAmount", item.Amount),
                ("PlayerData", PlayerData(p)), ("UpgradeData", UpgradeData(item.Level)), ("Chests", ArmyChests(p)), ("PrizeChests", new JArray()));
        });

        private JObject SetEquippedItems(JObject request) => ForPlayer(request, p =>
        {
            var unitToken = request["UnitType"];
            string unit = unitToken == null ? null
                : unitToken.Type == JTokenType.Integer ? ((int)unitToken == 999 ? "LootGoblin" : (int)unitToken < UnitTypes.Length && (int)unitToken >= 0 ? UnitTypes[(int)unitToken] : null)
                : (string)unitToken;
            bool available = unit != null && (p.Units.Contains(unit) || p.Locked.TryGetValue(unit, out int arena) && arena <= p.Arena);
            if (!available) return Answer(Status.InvalidUnitType, "The unit isn't available to the player");

            var abilities = (p.Equipped.TryGetValue(unit, out var equipped) ? equipped : new[] { "None", "None", "None" }).ToArray();
            foreach (var equipment in request["Equipments"] as JArray ?? new JArray())
            {
                string itemId = (string)equipment["ItemId"];
                int slot = (int?)equipment["Slot"] ?? -1;
                if (slot < 0 || slot > 2 || (itemId == "None" ? slot == 0 : p.Item(itemId) == null))
                    return Answer(Status.InvalidEquippedItem, "Invalid item " + itemId + " for slot " + slot);
                abilities[slot] = itemId;
            }
            p.Equipped[unit] = abilities;
            return Answer(Status.Ok);
        });

        private JObject UpdateTutorialPhase(JObject request) => ForPlayer(request, p =>
        {
            int chestType = ChestTypes["None"];
            int? lobbyPhase = (int?)request["LobbyPhase"], gamePhase = (int?)request["GamePhase"];
            if (lobbyPhase != null)
            {
                // LobbyTutorialPhase: UnlockMonsterChest 3 is the last.
                p.LobbyPhase = lobbyPhase == 3 ? 999 : lobbyPhase.Value;
            }
            if (gamePhase != null)
            {
                // GameTutorialPhase: playing the soldier (1) gives the tutorial chest that the first lobby phase opens;
                // PlayMonster 4 is the last, playing the monster gives a monster chest.
                p.GamePhase = gamePhase == 4 ? 999 : gamePhase.Value;
                int slot = Array.IndexOf(p.ArmyChests, null);
                if (gamePhase == 1 && slot >= 0 && !p.ArmyChests.Any(c => c?.Type == "Tutorial"))
                {
                    p.ArmyChests[slot] = new ArmyChest { Type = "Tutorial", Arena = p.Arena };
                    chestType = ChestTypes["Tutorial"];
                }
                if (gamePhase == 4)
                {
                    p.MonsterWins++;
                    chestType = ChestTypes["Monster"];
                }
            }
            return With(Answer(Status.Ok), ("ChestType", chestType));
        });

        private JObject GetGlobalLeaderboard(JObject request) => ForPlayer(request, p =>
        {
            var ordered = _players.OrderByDescending(x => x.Rank).ThenBy(x => _players.IndexOf(x)).ToList();
            int index = ordered.IndexOf(p);
            Func<Player, JObject> data = x => new JObject { ["PublicId"] = x.PublicId, ["Name"] = x.Name, ["Rank"] = x.Rank, ["Arena"] = x.Arena };
            var leaderboard = new JObject
            {
                ["Players"] = new JArray(ordered.Take(50).Select(data)),
                ["TopRelativePlayers"] = new JArray(ordered.Skip(Math.Max(0, index - 3)).Take(Math.Min(3, index)).Select(data)),
                ["BottomRelativePlayers"] = new JArray(ordered.Skip(index + 1).Take(3).Select(data)),
            };
            return With(Answer(Status.Ok), ("Leaderboard", leaderboard), ("PlayerPosition", index + 1));
        });

        // A player in a squad goes to its squad mate's game session.
        private JObject Matchmake(JObject request) => ForPlayer(request, p => With(Answer(Status.Ok), MatchmakeData(p, FindPlayer(p.SquadWith)?.GameSessionId)));

        // Puts the player in a game session (the given one, else the open one) on the configured game server.
        private JObject MatchmakeData(Player p, string gameSessionId)
        {
            if (gameSessionId == null)
            {
                if (_openGameSession == null || _openGameSessionPlayers >= 12)
                {
                    _openGameSession = "gsess-" + Guid.NewGuid().ToString("N");
                    _openGameSessionPlayers = 0;
                }
                _openGameSessionPlayers++;
                gameSessionId = _openGameSession;
            }
            p.GameSessionId = gameSessionId;
            return new JObject
            {
                ["ServerUrl"] = GameServerAddress, ["Port"] = GameServerPort, ["GameSessionId"] = gameSessionId,
                ["PlayerSessionId"] = "psess-" + Guid.NewGuid().ToString("N"),
            };
        }

        #endregion

        #region Chests

        // Opens a chest of the kind for the player: coins, gems and cards of its items. Answers the game's ChestData.
        private JObject OpenChest(Player p, string type)
        {
            var kind = Chests[type];
            int coins = _random.Next(kind.CoinsMin, kind.CoinsMax + 1);
            p.Cash += coins;
            p.Gems += kind.Gems;
            var cards = new JObject();
            var picked = p.Items.OrderBy(_ => _random.Next()).Take(3).ToList();
            for (int i = 0; i < kind.Cards && picked.Count > 0; i++)
            {
                var item = picked[_random.Next(picked.Count)];
                item.Amount++;
                cards[item.Id] = ((int?)cards[item.Id] ?? 0) + 1;
            }
            return new JObject { ["Type"] = ChestTypes[type], ["Coins"] = coins, ["Gems"] = kind.Gems, ["Items"] = cards };
        }

        // OpenChestResponse: the chest (opened first) and the player's balance after it.
        private JObject Opened(Player p, string type) =>
            With(Answer(Status.Ok), ("ChestData", OpenChest(p, type)), ("PlayerData", PlayerData(p)), ("UnlockedItems", new JArray()), ("UnlockedUnit", new JObject()));

        private JObject UnlockArmyChest(JObject request) => ForPlayer(request, p =>
        {
            int index = (int?)request["Index"] ?? -1;
            var chest = index >= 0 && index < ArmyChestSlots ? p.ArmyChests[index] : null;
            if (chest == null || chest.UnlockEnd != null) return Answer(Status.InvalidChest, "No locked chest in slot " + index);
            if (p.ArmyChests.Any(c => c != null && SecondsLeft(c.UnlockEnd) > 0)) return Answer(Status.InvalidChest, "Another chest is unlocking");
            chest.UnlockEnd = DateTime.UtcNow.AddSeconds(Chests[chest.Type].UnlockSeconds);
            return With(Answer(Status.Ok), ("OpenEndTime", SecondsLeft(chest.UnlockEnd)));
        });

        private JObject OpenArmyChest(JObject request, bool withGems) => ForPlayer(request, p =>
        {
            int index = (int?)request["Index"] ?? -1;
            var chest = index >= 0 && index < ArmyChestSlots ? p.ArmyChests[index] : null;
            if (chest == null) return Answer(Status.InvalidChest, "No chest in slot " + index);
            if (withGems)
            {
                int gems = OpenNowGems(chest);
                if (p.Gems < gems) return Answer(Status.InsufficientResources, "Not enough gems");
                p.Gems -= gems;
            }
            else if (chest.UnlockEnd == null || SecondsLeft(chest.UnlockEnd) > 0) return Answer(Status.ChestTimeNotElapsed, "The chest isn't unlocked yet");
            p.ArmyChests[index] = null;
            return Opened(p, chest.Type);
        });

        private JObject OpenFreeChest(JObject request) => ForPlayer(request, p =>
        {
            RefillFreeChests(p);
            if (p.FreeChests <= 0) return Answer(Status.NoFreeChests, "No free chest");
            p.FreeChests--;
            var answer = Opened(p, "Free");
            var free = FreeChest(p);
            return With(answer, ("FreeChests", free["Amount"]), ("TimeUntilNextFreeChest", free["NextChest"]));
        });

        private JObject OpenCrownChest(JObject request) => ForPlayer(request, p =>
        {
            if (p.CrownPoints < CrownChestMaxPoints) return Answer(Status.InsufficientCrownPoints, "Not enough crown points");
            p.CrownPoints -= CrownChestMaxPoints;
            return With(Opened(p, "Crown"), ("Points", p.CrownPoints), ("NextChest", 0));
        });

        private JObject OpenMonsterChest(JObject request) => ForPlayer(request, p =>
        {
            if (p.MonsterWins <= 0) return Answer(Status.InvalidChest, "No monster chest");
            p.MonsterWins--;
            return With(Opened(p, "Monster"), ("NextChest", 0), ("Wins", p.MonsterWins));
        });

        private JObject OpenLootGoblinChest(JObject request) => ForPlayer(request, p =>
        {
            if (!p.HasLootGoblinChest) return Answer(Status.InvalidChest, "No loot goblin chest");
            p.HasLootGoblinChest = false;
            return Opened(p, "LootGoblin");
        });

        private JObject GetChestDetails(JObject request) => ForPlayer(request, p =>
        {
            int type = (int?)request["ChestType"] ?? 0;
            string name = ChestTypes.FirstOrDefault(c => c.Value == type).Key;
            if (name == null || !Chests.TryGetValue(name, out var kind)) return Answer(Status.InvalidChest, "Unknown chest type " + type);
            return With(Answer(Status.Ok), ("CardsRange", kind.Cards + "-" + kind.Cards), ("CoinsRange", kind.CoinsMin + "-" + kind.CoinsMax),
                ("EpicGuaranteed", kind.Epic), ("LegendaryGuaranteed", kind.Legendary), ("ChestType", type));
        });

        private JObject ReprocessChests(JObject request) => ForPlayer(request, p =>
            With(Answer(Status.Ok), ("FreeChest", FreeChest(p)), ("CrownChest", CrownChest(p)), ("MonsterChest", MonsterChest(p)), ("Chests", ArmyChests(p))));

        #endregion

        #region Store

        private JObject StartTransaction(JObject request) => ForPlayer(request, p =>
        {
            var package = IapStore.FirstOrDefault(x => x.Id == (string)request["InternalCode"]);
            if (package == null) return Answer(Status.IapFailed, "Unknown package " + (string)request["InternalCode"]);
            var transaction = new Transaction { Id = "tr-" + Guid.NewGuid().ToString("N"), PlayerId = p.PlayerId, PackageId = package.Id };
            _transactions[transaction.Id] = transaction;
            return With(Answer(Status.Ok), ("PlayerId", p.PlayerId), ("InternalCode", package.Id), ("ExternalCode", package.ExternalCode), ("TransactionId", transaction.Id));
        });

        // The purchase is verified against the transaction: unpaid (refused) unless a test marked it paid or the receipt
        // names an order the store (the IAP stand-in) took payment for, with this transaction as its payload.
        private JObject ProcessTransaction(JObject request) => ForPlayer(request, p =>
        {
            if (!_transactions.TryGetValue((string)request["TransactionId"] ?? string.Empty, out var transaction) || transaction.PlayerId != p.PlayerId)
                return Answer(Status.IapFailed, "Unknown transaction");
            if (transaction.Done) return Answer(Status.IapFailed, "The transaction was already processed");
            if (!transaction.Paid && !PaidInStore((string)request["ReceiptData"], transaction.Id)) return Answer(Status.IapFailed, "The purchase could not be verified");

            var package = IapStore.First(x => x.Id == transaction.PackageId);
            transaction.Done = true;
            p.Gems += package.Amount;
            return With(Answer(Status.Ok), ("TransactionId", transaction.Id), ("InternalCode", package.Id), ("PlayerId", p.PlayerId),
                ("PlayerData", PlayerData(p)), ("Items", Items(p)), ("ChestData", null), ("Gems", package.Amount), ("Coins", 0));
        });

        private static bool PaidInStore(string receipt, string transactionId)
        {
            JObject purchase;
            try { purchase = JObject.Parse(receipt ?? "{}"); }
            catch (JsonException) { return false; }
            return (string)purchase["developerPayload"] == transactionId && UnityEngine.Purchasing.UnityPurchasing.IsPaidOrder((string)purchase["orderId"], transactionId);
        }

        private JObject CancelTransaction(JObject request) => ForPlayer(request, p =>
        {
            string id = (string)request["TransactionId"] ?? string.Empty;
            if (!_transactions.TryGetValue(id, out var transaction) || transaction.PlayerId != p.PlayerId || transaction.Done)
                return Answer(Status.GeneralError, "No open transaction " + id);
            _transactions.Remove(id);
            return Answer(Status.Ok);
        });

        private JObject BuyInnerPackage(JObject request, bool specialOffer) => ForPlayer(request, p =>
        {
            string id = (string)request["PackageId"];
            SpecialOffers(p);
            p.Offers.TryGetValue(id ?? string.Empty, out var offer);
            var package = specialOffer ? null : CoinsStore.Concat(ChestsStore).FirstOrDefault(x => x.Id == id);
            if (specialOffer ? offer == null : package == null) return Answer(Status.GeneralError, "Unknown package " + id);

            int price = specialOffer ? offer.Price : package.Price;
            bool coins = specialOffer || package.PriceType == 1;
            if ((coins ? p.Cash : p.Gems) < price) return Answer(Status.InsufficientResources, "Not enough " + (coins ? "coins" : "gems"));
            if (coins) p.Cash -= price; else p.Gems -= price;

            JObject chest = null;
            if (specialOffer)
            {
                p.Item(offer.Ability).Amount += offer.Amount;
                offer.Price *= 2;
            }
            else if (package.Content == "Coins") p.Cash += package.Amount;
            else chest = new JObject { ["ChestData"] = OpenChest(p, package.ChestType), ["UnlockedItems"] = new JArray() };

            return With(Answer(Status.Ok), ("PackageId", id), ("PlayerData", PlayerData(p)), ("Items", Items(p)), ("ChestData", chest),
                ("NewPrice", specialOffer ? offer.Price : price));
        });

        private JObject ReprocessSpecialOffers(JObject request) => ForPlayer(request, p => With(Answer(Status.Ok), ("SpecialOffersStore", SpecialOffers(p))));

        #endregion

        #region Friends and squads

        private FriendStatus StatusOf(Player p) =>
            p.SquadWith != null ? FriendStatus.InSquad
            : p.GameSessionId != null ? FriendStatus.InGame
            : p.SessionToken != null && DateTime.UtcNow - p.LastSeen < TimeSpan.FromMinutes(30) ? FriendStatus.Online
            : FriendStatus.Offline;

        private JObject FriendData(Player f, bool withStatus)
        {
            var data = new JObject { ["PublicId"] = f.PublicId, ["Name"] = f.Name, ["Rank"] = f.Rank, ["Arena"] = f.Arena, ["Fbid"] = f.FacebookId };
            if (withStatus) data["Status"] = (int)StatusOf(f);
            return data;
        }

        private JObject GetFriends(JObject request) => ForPlayer(request, p =>
            With(Answer(Status.Ok),
                ("FriendRequests", new JArray(p.FriendRequests.Select(FindPlayer).Where(f => f != null).Select(f => FriendData(f, false)))),
                ("Friends", new JArray(p.Friends.Select(FindPlayer).Where(f => f != null).Select(f => FriendData(f, true))))));

        // FriendRequestActionType: Accept 0, Ignore 1, Block 2 (also how a friend is removed).
        private JObject RespondFriendRequest(JObject request) => ForPlayer(request, p =>
        {
            var from = FindPlayer((string)request["PublicId"]);
            if (from != null && (int?)request["FriendRequestAction"] == 2 && p.Friends.Remove(from.PlayerId))
            {
                from.Friends.Remove(p.PlayerId); // blocking a friend removes the friendship
                return Answer(Status.Ok);
            }
            if (from == null || !p.FriendRequests.Remove(from.PlayerId)) return Answer(Status.PlayerNotFound, "No friend request from that player");
            if ((int?)request["FriendRequestAction"] != 0) return Answer(Status.Ok);
            p.Friends.Add(from.PlayerId);
            from.Friends.Add(p.PlayerId);
            from.FriendRequests.Remove(p.PlayerId);
            return With(Answer(Status.Ok), ("FriendData", FriendData(from, true)));
        });

        // A player's invite link (InviteFriendUrl) followed by the player of the session: the two become friends.
        private JObject FollowInvite(string publicId, JObject request) => ForPlayer(request, p =>
        {
            var inviter = FindPlayer(publicId);
            if (inviter == null || inviter == p) return Answer(Status.PlayerNotFound, "No such invite");
            Befriend(p, inviter);
            return With(Answer(Status.Ok), ("FriendData", FriendData(inviter, true)));
        });

        private static void Befriend(Player a, Player b)
        {
            if (!a.Friends.Contains(b.PlayerId)) a.Friends.Add(b.PlayerId);
            if (!b.Friends.Contains(a.PlayerId)) b.Friends.Add(a.PlayerId);
        }

        private Player Friend(Player p, JObject request)
        {
            var friend = FindPlayer((string)request["PublicId"]);
            return friend != null && p.Friends.Contains(friend.PlayerId) ? friend : null;
        }

        private JObject InviteToSquad(JObject request) => ForPlayer(request, p =>
        {
            var friend = Friend(p, request);
            if (friend == null) return Answer(Status.PlayerNotFound, "Not a friend");
            switch (StatusOf(friend))
            {
                case FriendStatus.Offline: return Answer(Status.FriendIsOffline, "The friend is offline");
                case FriendStatus.InSquad: return Answer(Status.FriendInSquad, "The friend is in a squad");
            }
            if (!friend.SquadInvites.Contains(p.PlayerId)) friend.SquadInvites.Add(p.PlayerId);
            PushSquadMessage(friend, p, 1);
            return With(Answer(Status.Ok), ("Timeout", SquadInviteTimeout));
        });

        // RealtimeSquadDataType: Invite 1, Accept 2, Reject 3, Cancel 4; PublicId is the other player.
        private JObject HandleSquadMessage(JObject request) => ForPlayer(request, p =>
        {
            var other = Friend(p, request);
            if (other == null) return Answer(Status.PlayerNotFound, "Not a friend");
            int reason = (int?)request["Reason"] ?? 0;
            switch (reason)
            {
                case 1:
                    if (!other.SquadInvites.Contains(p.PlayerId)) other.SquadInvites.Add(p.PlayerId);
                    PushSquadMessage(other, p, reason);
                    return With(Answer(Status.Ok), ("Matchmake", null));
                case 2:
                    if (!p.SquadInvites.Remove(other.PlayerId)) return Answer(Status.FriendCanceled, "The invitation was canceled");
                    p.SquadWith = other.PlayerId;
                    other.SquadWith = p.PlayerId;
                    p.SquadSince = other.SquadSince = DateTime.UtcNow;
                    PushSquadMessage(other, p, reason);
                    return With(Answer(Status.Ok), ("Matchmake", MatchmakeData(p, other.GameSessionId)));
                default:
                    p.SquadInvites.Remove(other.PlayerId);
                    other.SquadInvites.Remove(p.PlayerId);
                    PushSquadMessage(other, p, reason);
                    return With(Answer(Status.Ok), ("Matchmake", null));
            }
        });

        // A squad message (RealtimeMessage of type Squad) on the player's realtime channel, from the other player.
        private void PushSquadMessage(Player to, Player from, int reason) =>
            PushRealtime(to, new JObject
            {
                ["Type"] = 1,
                ["SquadMessage"] = new JObject { ["Reason"] = reason, ["Name"] = from.Name, ["PublicId"] = from.PublicId, ["Timeout"] = SquadInviteTimeout },
            });

        private JObject JoinFriend(JObject request) => ForPlayer(request, p =>
        {
            var friend = Friend(p, request);
            if (friend == null) return Answer(Status.PlayerNotFound, "Not a friend");
            switch (StatusOf(friend))
            {
                case FriendStatus.Offline: return Answer(Status.FriendIsOffline, "The friend is offline");
                case FriendStatus.Online: return Answer(Status.FriendInLobby, "The friend is in the lobby");
            }
            return With(Answer(Status.Ok), ("Matchmake", MatchmakeData(p, friend.GameSessionId)));
        });

        #endregion

        #region Game server (internal)

        private JObject InternalLogin(JObject request)
        {
            var p = BySession(request);
            if (p == null) return Answer(Status.InvalidSession, "Unknown session token");
            p.GameSessionId = (string)request["GameSessionId"] ?? p.GameSessionId;
            p.InGameSince = DateTime.UtcNow;
            var friendsInSession = p.Friends.Select(FindPlayer).Where(f => f != null && f.GameSessionId != null && f.GameSessionId == p.GameSessionId);
            var social = new JObject
            {
                ["State"] = p.SquadWith != null ? 1 : 0, ["FriendId"] = p.SquadWith,
                ["SessionFriends"] = new JArray(friendsInSession.Select(f => f.PlayerId)),
            };
            return With(Answer(Status.Ok), ("PlayerId", p.PlayerId), ("PublicId", p.PublicId), ("Name", p.Name), ("PlayerData", PlayerData(p)),
                ("Items", Items(p)), ("TimeSinceLastLG", (long)(DateTime.UtcNow - p.LastLootGoblin).TotalSeconds), ("IsMissedLG", p.MissedLootGoblin),
                ("SocialInfo", social));
        }

        private JObject UpdateLootGoblin(JObject request)
        {
            var p = FindPlayer((string)request["PlayerId"]) ?? BySession(request);
            if (p == null) return Answer(Status.PlayerNotFound, "Unknown player");
            bool missed = (bool?)request["IsMiss"] ?? false;
            p.MissedLootGoblin = missed;
            if (!missed) p.HasLootGoblinChest = true;
            p.LastLootGoblin = DateTime.UtcNow;
            return Answer(Status.Ok);
        }

        private static List<string> Ids(JToken token) => (token as JArray ?? new JArray()).Select(x => (string)x).ToList();

        private JObject MutationPoints(IEnumerable<string> playerIds) =>
            new JObject(playerIds.Select(FindPlayer).Where(x => x != null).Select(x => new JProperty(x.PlayerId, x.CrownPoints)));

        private JObject RoundStart(JObject request)
        {
            var round = new Round { Monsters = Ids(request["MonstersPlayerIds"]), Army = Ids(request["ArmyPlayerIds"]) };
            _rounds[(string)request["GameSessionId"] ?? string.Empty] = round;
            return With(Answer(Status.Ok), ("PlayersNewMutationPointState", MutationPoints(round.Monsters.Concat(round.Army))));
        }

        // Winner is UnitMetaType (Army 0, Monster 1). A winner gains rank, coins and a round chest in a free slot; every
        // player gains crown points by the monsters' stars (monsters their stars, the army the rest of 3).
        private JObject RoundEnd(JObject request)
        {
            _rounds.TryGetValue((string)request["GameSessionId"] ?? string.Empty, out var round);
            if (round != null) round.Over = true;
            bool monstersWon = (int?)request["Winner"] == 1;
            int monsterStars = (int?)request["MonsterStars"] ?? 0;
            var results = new JArray();
            var ids = new List<string>();
            foreach (var playerData in request["PlayersData"] as JArray ?? new JArray())
            {
                var p = FindPlayer((string)playerData["Id"]);
                if (p == null) continue;
                ids.Add(p.PlayerId);
                bool isMonster = round != null && round.Monsters.Contains(p.PlayerId);
                bool won = monstersWon == isMonster;
                int roundRank = (int?)playerData["RoundRank"] ?? 0, arena = p.Arena;

                int rankPoints = won ? 30 : -Math.Min(15, p.Rank);
                p.Rank += rankPoints;
                p.Cash += (won ? 50 : 20) + Math.Max(0, 4 - Math.Max(1, roundRank)) * 10;
                int stars = isMonster ? monsterStars : Math.Max(0, 3 - monsterStars);
                bool crownChest = p.CrownPoints < CrownChestMaxPoints && p.CrownPoints + stars >= CrownChestMaxPoints;
                p.CrownPoints += stars;
                if (isMonster && won) p.MonsterWins++;

                string chest = "None";
                int slot = Array.IndexOf(p.ArmyChests, null);
                if (won && slot >= 0)
                {
                    chest = RoundChestCycle[p.RoundChests++ % RoundChestCycle.Length];
                    p.ArmyChests[slot] = new ArmyChest { Type = chest, Arena = p.Arena };
                }
                if (p.Arena > arena) p.PendingArena = p.Arena;

                results.Add(new JObject
                {
                    ["Id"] = p.PlayerId, ["RankPoints"] = rankPoints, ["TotalRankPoints"] = p.Rank, ["MaxRankPoints"] = p.Arena * ArenaRankStep,
                    ["Arena"] = p.Arena, ["Cash"] = p.Cash, ["Gems"] = p.Gems, ["StarPoints"] = stars, ["CrownPoints"] = p.CrownPoints,
                    ["ChestType"] = ChestTypes[chest], ["ReceivedCrownChest"] = crownChest, ["ReceivedMonsterChest"] = isMonster && won,
                });
            }
            return With(Answer(Status.Ok), ("PlayersData", results), ("PlayersNewMutationPointState", MutationPoints(ids)),
                ("Version", (string)request["Version"]), ("ServerParams", ServerParams()));
        }

        // The game's own round settings (GlobalConfigManager's defaults); bot parameters and score formulas are left to
        // the client's fallback.
        private static JObject ServerParams() => new JObject
        {
            ["MaxPlayerSessionsPerGameSession"] = 12, ["MaxMonstersPerGameSession"] = 2, ["PlayerRespawnTime"] = 10, ["RoundOverTime"] = 10,
            ["UnitSelectionTime"] = 10, ["RoundTime"] = 60, ["EndOfRoundTimerDuration"] = 10, ["ArcadeModeDestructionPercentage"] = 0.5,
            ["UnitKilledDestructionPercentage"] = 0.01, ["LifeStealPercentagePerUnitKill"] = 0.025, ["DeductRespawnTimePerObjectiveDestroyed"] = true,
            ["MonsterLifeFormula"] = "{BASE}* (({ARENA} - 1) / 10 + 1)", ["RecordHeatmapInformation"] = false, ["HeatmapTickInterval"] = 5,
            ["LootGoblin"] = new JObject { ["SecondsUntilShow"] = 3600, ["Chance"] = 0.1, ["ChanceIncreaseLevel"] = 0.05, ["ChanceWhenMiss"] = 0.5 },
            ["MapsProgression"] = new JObject { ["1"] = "District_13", ["2"] = "Down_Town", ["3"] = "Irem", ["4"] = "No_Limits" },
        };

        private JObject ServerStart(JObject request) =>
            With(Answer(Status.Ok), ("ServerParams", ServerParams()), ("Timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds()), ("Version", (string)request["Version"]));

        // Leaving a round that is still on costs 10 rank points. Leaving ends the player's squad, but not when the game
        // left is the one the player left for its squad's (entered before the squad formed).
        private JObject PlayerLeave(JObject request)
        {
            var p = FindPlayer((string)request["PlayerId"]);
            if (p == null) return Answer(Status.PlayerNotFound, "Unknown player");
            _rounds.TryGetValue((string)request["GameSessionId"] ?? p.GameSessionId ?? string.Empty, out var round);
            int rankPoints = round != null && !round.Over && (round.Army.Contains(p.PlayerId) || round.Monsters.Contains(p.PlayerId)) ? -Math.Min(10, p.Rank) : 0;
            p.Rank += rankPoints;
            if (p.SquadWith == null || p.InGameSince > p.SquadSince)
            {
                p.GameSessionId = null;
                var squadMate = FindPlayer(p.SquadWith);
                if (squadMate != null) squadMate.SquadWith = null;
                p.SquadWith = null;
            }
            return With(Answer(Status.Ok), ("RankPoints", rankPoints), ("TotalRankPoints", p.Rank), ("PlayerId", p.PlayerId));
        }

        private JObject GameSessionTerminate(JObject request)
        {
            string id = (string)request["GameSessionId"] ?? string.Empty;
            _rounds.Remove(id);
            if (_openGameSession == id) _openGameSession = null;
            foreach (var p in _players.Where(x => x.GameSessionId == id)) p.GameSessionId = null;
            return Answer(Status.Ok);
        }

        #endregion

        #region Configuration repository

        // The preloader data file (GET <ConfigurationRepositoryUrl>/preloader.json): the maintenance flag, no blacklisted
        // log messages and the seconds each combo (score, kills, destroys) lasts without a gain; the client keeps its
        // own notification texts and combo levels.
        private JObject PreloaderData(JObject request) => new JObject
        {
            ["IsMaintaneceMode"] = MaintenanceMode, ["LogBlacklist"] = new JArray(),
            ["ComboSlidingWindows"] = new JObject { ["Score"] = 3, ["Kills"] = 5, ["Destroys"] = 5 },
        };

        #endregion
    }
}
