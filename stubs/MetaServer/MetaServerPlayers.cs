// Plain stand-in for the game's meta server: the players, rounds and store transactions it keeps in memory, its
// settings for new players and its catalog (chests, store packages, upgrade prices), and the JSON of the game's meta
// objects built from them (PlayerData, ArmoryItemData, UnitEquippedItems, ArmyChestData, the chest and store data).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MetaServer
{
    public partial class MetaServerStandIn
    {
        // The game's enums as numbers, as the client writes and reads them.
        private enum Status
        {
            Ok = 0, InvalidGameVersion = 1, InvalidName = 2, InvalidSession = 8, PlayerNotFound = 9,
            InsufficientAmountForLevelUp = 10, InsufficientCashForLevelUp = 11, ArmyItemNotFound = 12, CannotLevelUp = 13,
            InvalidChest = 14, NoFreeChests = 18, InvalidUnitType = 19, InvalidEquippedItem = 20, IapFailed = 21,
            InsufficientResources = 27, InsufficientCrownPoints = 28, ChestTimeNotElapsed = 29, FriendIsOffline = 30,
            FriendInLobby = 31, FriendInSquad = 33, FriendCanceled = 34, SquadInvitationTimeout = 35, GeneralError = 999,
        }

        private enum FriendStatus { Offline, InSquad, InGame, Online }

        private static readonly string[] UnitTypes =
        {
            "Bruiser", "Soldier", "JetFighter", "Helicopter", "Humvee", "HumveeGunner", "RpgSoldier", "Artillery", "Engineer",
            "Mech", "GatlingTurretGunner", "Crawler", "BugMinion", "Medic", "DummyMonster", "DummySoldier", "DummyHelicopter", "Mechazoid",
        };

        private static readonly string[] MonsterUnits = { "Bruiser", "Crawler", "DummyMonster", "Mechazoid" };

        private static readonly Dictionary<string, int> ChestTypes = new Dictionary<string, int>
        {
            ["None"] = 0, ["Free"] = 1, ["Basic"] = 2, ["Common"] = 3, ["Epic"] = 4, ["Legendary"] = 5, ["Rare"] = 6,
            ["Crown"] = 7, ["Monster"] = 8, ["Tutorial"] = 9, ["LootGoblin"] = 999,
        };

        private class ChestKind
        {
            public int CoinsMin, CoinsMax, Gems, Cards, UnlockSeconds, Epic, Legendary;
        }

        private static readonly Dictionary<string, ChestKind> Chests = new Dictionary<string, ChestKind>
        {
            ["Free"] = new ChestKind { CoinsMin = 20, CoinsMax = 40, Cards = 3 },
            ["Basic"] = new ChestKind { CoinsMin = 30, CoinsMax = 60, Cards = 4, UnlockSeconds = 3 * 3600 },
            ["Common"] = new ChestKind { CoinsMin = 50, CoinsMax = 100, Cards = 8, UnlockSeconds = 3 * 3600 },
            ["Rare"] = new ChestKind { CoinsMin = 100, CoinsMax = 200, Gems = 2, Cards = 15, UnlockSeconds = 8 * 3600 },
            ["Epic"] = new ChestKind { CoinsMin = 300, CoinsMax = 500, Gems = 5, Cards = 30, UnlockSeconds = 12 * 3600, Epic = 1 },
            ["Legendary"] = new ChestKind { CoinsMin = 800, CoinsMax = 1200, Gems = 10, Cards = 60, UnlockSeconds = 24 * 3600, Epic = 2, Legendary = 1 },
            ["Crown"] = new ChestKind { CoinsMin = 200, CoinsMax = 400, Gems = 5, Cards = 20 },
            ["Monster"] = new ChestKind { CoinsMin = 150, CoinsMax = 300, Gems = 3, Cards = 15 },
            ["Tutorial"] = new ChestKind { CoinsMin = 100, CoinsMax = 100, Cards = 10, UnlockSeconds = 10 },
            ["LootGoblin"] = new ChestKind { CoinsMin = 100, CoinsMax = 300, Gems = 5, Cards = 10 },
        };

        // Round chests a winner gets, in turn.
        private static readonly string[] RoundChestCycle = { "Basic", "Common", "Basic", "Rare", "Common", "Basic", "Epic", "Common", "Legendary" };

        private class StorePackage
        {
            public string Id, Name, Content, ChestType, ExternalCode;
            public int Amount, Price, PriceType; // PriceType: 0 Gems, 1 Coins (the game's PriceType)
            public float IapPrice;
        }

        private static readonly StorePackage[] CoinsStore =
        {
            new StorePackage { Id = "coins_1", Name = "Pouch of Coins", Content = "Coins", Amount = 400, Price = 20 },
            new StorePackage { Id = "coins_2", Name = "Bag of Coins", Content = "Coins", Amount = 2200, Price = 100 },
            new StorePackage { Id = "coins_3", Name = "Chest of Coins", Content = "Coins", Amount = 12000, Price = 500 },
        };

        private static readonly StorePackage[] ChestsStore =
        {
            new StorePackage { Id = "chest_rare", Name = "Rare Chest", Content = "Chest", ChestType = "Rare", Amount = 1, Price = 60 },
            new StorePackage { Id = "chest_epic", Name = "Epic Chest", Content = "Chest", ChestType = "Epic", Amount = 1, Price = 250 },
            new StorePackage { Id = "chest_legendary", Name = "Legendary Chest", Content = "Chest", ChestType = "Legendary", Amount = 1, Price = 700 },
        };

        // The app store product of each IAP package (its ExternalCode) and its price in US dollars.
        public static IReadOnlyDictionary<string, decimal> IapPrices => IapStore.ToDictionary(x => x.ExternalCode, x => (decimal)x.IapPrice);

        private static readonly StorePackage[] IapStore =
        {
            new StorePackage { Id = "gems_1", Name = "Handful of Gems", Content = "Gems", Amount = 80, IapPrice = 0.99f, ExternalCode = "gems_80" },
            new StorePackage { Id = "gems_2", Name = "Pile of Gems", Content = "Gems", Amount = 500, IapPrice = 4.99f, ExternalCode = "gems_500" },
            new StorePackage { Id = "gems_3", Name = "Crate of Gems", Content = "Gems", Amount = 1200, IapPrice = 9.99f, ExternalCode = "gems_1200" },
        };

        // Max item levels by rarity (the client's own numbers); the stand-in holds every item as Common.
        private const int MaxItemLevel = 13;
        private const int ArmyChestSlots = 4;
        private const int ArenaRankStep = 400;
        private const int MaxArena = 10;
        private const int MaxFreeChests = 2;
        private const int CrownChestMaxPoints = 10;
        private const int SquadInviteTimeout = 30;

        private readonly Random _random;
        private readonly List<Player> _players = new List<Player>();
        private readonly Dictionary<string, Transaction> _transactions = new Dictionary<string, Transaction>();
        private readonly Dictionary<string, Round> _rounds = new Dictionary<string, Round>();
        private string _openGameSession;
        private int _openGameSessionPlayers;

        #region New players

        public int StartingCash { get; set; } = 1000;
        public int StartingGems { get; set; } = 50;

        // The army chests a new player holds in its first slots (chest type names: "Basic", "Rare", ...).
        public string[] StartingArmyChests { get; set; } = new string[0];

        // Abilities a new player owns besides the equipped ones (its armory items at level 1).
        public string[] StartingSpareItems { get; set; } = new string[0];

        // How long a free chest takes to come back.
        public int FreeChestSeconds { get; set; } = 4 * 3600;

        // How long the special offers last (0: until the next UTC midnight).
        public int SpecialOffersSeconds { get; set; }

        // A new player's arena (over 1: reached in its last round, so its first login announces it).
        public int StartingArena { get; set; } = 1;

        // A new player's progress towards the crown and monster chests, and a loot goblin chest to claim.
        public int StartingCrownPoints { get; set; }
        public int StartingMonsterWins { get; set; }
        public bool StartingLootGoblinChest { get; set; }

        // Cards of each starting item (the first upgrade needs 10).
        public int StartingItemAmount { get; set; } = 10;

        // The tutorial phases a new player has done (LobbyTutorialPhase / GameTutorialPhase numbers; 0 = New).
        public int StartingLobbyPhase { get; set; }
        public int StartingGamePhase { get; set; }

        // Unit type name -> the abilities equipped in its slots 0..2; every one is a starting armory item at level 1.
        // It should name the abilities of the abilities data file (Resources Data/abilities).
        public Dictionary<string, string[]> StartingEquipment { get; set; } = new Dictionary<string, string[]>
        {
            ["Soldier"] = new[] { "M16", "Grenade", "StimPack" },
            ["Helicopter"] = new[] { "Minigun", "RocketBarrage", "Boosters" },
            ["Humvee"] = new[] { "GattlingVulcan", "Mine", "Shield" },
            ["Bruiser"] = new[] { "Swipe", "FlameBreath", "Smash" },
            ["Crawler"] = new[] { "Bite", "Burrow", "CrawlBall" },
        };

        // Unit type name -> the arena that unlocks it.
        public Dictionary<string, int> LockedUnits { get; set; } = new Dictionary<string, int>
        {
            ["JetFighter"] = 2, ["RpgSoldier"] = 2, ["Engineer"] = 3, ["Medic"] = 3, ["Artillery"] = 4, ["Mech"] = 5, ["Mechazoid"] = 6,
        };

        #endregion

        private class Item
        {
            public string Id;
            public int Level = 1, Amount;
        }

        private class ArmyChest
        {
            public string Type;
            public int Arena;
            public DateTime? UnlockEnd;
        }

        private class Offer
        {
            public string Ability;
            public int Amount, Price;
        }

        private class Player
        {
            public string PlayerId, PublicId, DeviceId, FacebookId, GameServicesId, Name, SessionToken, DeviceToken, ClientMessage;
            public int Cash, Gems, Rank, CrownPoints, MonsterWins, FreeChests, LobbyPhase, GamePhase, RoundChests, PendingArena;
            public DateTime FreeChestNext, LastLootGoblin, LastSeen;
            public bool HasLootGoblinChest, MissedLootGoblin, IsFirstLogin = true;
            public string GameSessionId, SquadWith;
            public DateTime InGameSince, SquadSince; // the player's last internal login; when its squad formed
            public readonly List<Item> Items = new List<Item>();
            public readonly Dictionary<string, string[]> Equipped = new Dictionary<string, string[]>();
            public readonly List<string> Units = new List<string>();
            public readonly Dictionary<string, int> Locked = new Dictionary<string, int>();
            public readonly ArmyChest[] ArmyChests = new ArmyChest[ArmyChestSlots];
            public readonly List<string> Friends = new List<string>(), FriendRequests = new List<string>(), SquadInvites = new List<string>();
            public readonly Dictionary<string, Offer> Offers = new Dictionary<string, Offer>();
            public DateTime OffersUntil;
            public List<JObject> PromotionalPopups = new List<JObject>();

            public int Arena => Math.Min(MaxArena, 1 + Rank / ArenaRankStep);
            public Item Item(string id) => Items.FirstOrDefault(item => item.Id == id);
        }

        private class Transaction
        {
            public string Id, PlayerId, PackageId;
            public bool Paid, Done;
        }

        private class Round
        {
            public List<string> Monsters = new List<string>(), Army = new List<string>();
            public bool Over;
        }

        private Player NewPlayer(string deviceId)
        {
            var player = new Player
            {
                PlayerId = deviceId == null ? Guid.NewGuid().ToString("N") : StableId(deviceId), // a device is always the same player
                PublicId = Guid.NewGuid().ToString("N"),
                DeviceId = deviceId,
                Cash = StartingCash,
                Gems = StartingGems,
                LobbyPhase = StartingLobbyPhase,
                GamePhase = StartingGamePhase,
                FreeChests = 1,
                FreeChestNext = DateTime.UtcNow.AddSeconds(FreeChestSeconds),
                LastLootGoblin = DateTime.UtcNow,
                CrownPoints = StartingCrownPoints,
                MonsterWins = StartingMonsterWins,
                HasLootGoblinChest = StartingLootGoblinChest,
                Rank = (StartingArena - 1) * ArenaRankStep,
                PendingArena = StartingArena > 1 ? StartingArena : 0,
            };
            foreach (var unit in StartingEquipment)
            {
                player.Units.Add(unit.Key);
                player.Equipped[unit.Key] = unit.Value.Concat(Enumerable.Repeat("None", 3)).Take(3).ToArray();
                foreach (var ability in unit.Value.Where(a => a != "None" && player.Item(a) == null))
                    player.Items.Add(new Item { Id = ability, Amount = StartingItemAmount });
            }
            foreach (var spare in StartingSpareItems.Where(a => player.Item(a) == null)) player.Items.Add(new Item { Id = spare, Amount = StartingItemAmount });
            foreach (var locked in LockedUnits) player.Locked[locked.Key] = locked.Value;
            for (int i = 0; i < StartingArmyChests.Length; i++) player.ArmyChests[i] = new ArmyChest { Type = StartingArmyChests[i], Arena = player.Arena };
            _players.Add(player);
            return player;
        }

        private static string StableId(string deviceId) =>
            new Guid(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes("player:" + deviceId))).ToString("N");

        private Player FindPlayer(string id) =>
            string.IsNullOrEmpty(id) ? null : _players.FirstOrDefault(p => p.PlayerId == id || p.PublicId == id || p.DeviceId == id);

        private Player BySession(JObject request)
        {
            string token = (string)request["SessionToken"];
            return string.IsNullOrEmpty(token) ? null : _players.FirstOrDefault(p => p.SessionToken == token);
        }

        #region JSON of the game's meta objects

        private static JObject PlayerData(Player p) => new JObject { ["Cash"] = p.Cash, ["Gems"] = p.Gems, ["Rank"] = p.Rank, ["Arena"] = p.Arena };

        private static JObject UpgradeData(int level) => new JObject { ["Amount"] = 10 * level, ["Cash"] = 100 * level };

        private static JObject ItemData(Item item) => new JObject
        {
            ["Id"] = item.Id, ["Level"] = item.Level, ["Amount"] = item.Amount, ["IsMaxLevel"] = item.Level >= MaxItemLevel,
            ["UpgradeData"] = UpgradeData(item.Level),
        };

        private static JArray Items(Player p) => new JArray(p.Items.Select(ItemData));

        private static JArray EquippedItems(Player p) =>
            new JArray(p.Equipped.Select(e => new JObject { ["UnitType"] = e.Key, ["Abilities"] = new JArray(e.Value) }));

        private static int SecondsLeft(DateTime? end) => end == null ? 0 : Math.Max(0, (int)Math.Ceiling((end.Value - DateTime.UtcNow).TotalSeconds));

        // Gems that open a chest now: one for every started 10 minutes left (the client's own rule); tutorial chests are free.
        private static int OpenNowGems(ArmyChest chest) =>
            chest.Type == "Tutorial" ? 0 : (int)Math.Ceiling((chest.UnlockEnd == null ? Chests[chest.Type].UnlockSeconds : SecondsLeft(chest.UnlockEnd)) / 600f);

        private static JArray ArmyChests(Player p)
        {
            var chests = new JArray();
            for (int i = 0; i < ArmyChestSlots; i++)
            {
                var chest = p.ArmyChests[i];
                if (chest == null) continue;
                chests.Add(new JObject
                {
                    ["Index"] = i, ["ChestType"] = ChestTypes[chest.Type], ["Arena"] = chest.Arena, ["OpenEndTime"] = chest.UnlockEnd == null ? Chests[chest.Type].UnlockSeconds : SecondsLeft(chest.UnlockEnd),
                    ["Gems"] = OpenNowGems(chest), ["IsActive"] = chest.UnlockEnd != null,
                });
            }
            return chests;
        }

        // Free chests come back one every FreeChestSeconds, up to MaxFreeChests.
        private void RefillFreeChests(Player p)
        {
            while (p.FreeChests < MaxFreeChests && DateTime.UtcNow >= p.FreeChestNext)
            {
                p.FreeChests++;
                p.FreeChestNext = p.FreeChestNext.AddSeconds(FreeChestSeconds);
            }
            if (p.FreeChests >= MaxFreeChests) p.FreeChestNext = DateTime.UtcNow.AddSeconds(FreeChestSeconds);
        }

        private JObject FreeChest(Player p)
        {
            RefillFreeChests(p);
            return new JObject { ["Amount"] = p.FreeChests, ["NextChest"] = SecondsLeft(p.FreeChestNext) };
        }

        private static JObject CrownChest(Player p) => new JObject { ["Points"] = p.CrownPoints, ["NextChest"] = 0 };

        private static JObject MonsterChest(Player p) => new JObject { ["Wins"] = p.MonsterWins, ["NextChest"] = 0 };

        private static JObject PackageData(StorePackage package, int price, string itemType, bool isMonsterAbility)
        {
            var data = new JObject
            {
                ["Id"] = package.Id, ["Price"] = package.IapPrice > 0 ? package.IapPrice : price, ["PackageName"] = package.Name,
                ["Items"] = new JArray(new JObject
                {
                    ["Name"] = package.Content, ["Amount"] = package.Amount, ["Type"] = itemType, ["Rarity"] = 0, ["IsMonsterAbility"] = isMonsterAbility,
                }),
            };
            if (package.ExternalCode != null) data["ExternalCode"] = package.ExternalCode;
            else { data["Discount"] = 0; data["PriceType"] = package.PriceType; }
            return data;
        }

        private static JArray Store(IEnumerable<StorePackage> packages) =>
            new JArray(packages.Select(p => PackageData(p, p.Price, p.ChestType ?? p.Content, false)));

        // Daily deals: cards of three of the player's items, for coins; they change every day (UTC), or every
        // SpecialOffersSeconds.
        private JObject SpecialOffers(Player p)
        {
            if (DateTime.UtcNow >= p.OffersUntil)
            {
                p.OffersUntil = SpecialOffersSeconds > 0 ? DateTime.UtcNow.AddSeconds(SpecialOffersSeconds) : DateTime.UtcNow.Date.AddDays(1);
                p.Offers.Clear();
                foreach (var item in p.Items.OrderBy(_ => _random.Next()).Take(3))
                    p.Offers["offer_" + item.Id] = new Offer { Ability = item.Id, Amount = 10, Price = 200 };
            }
            return new JObject
            {
                ["TimeUntilRefresh"] = (int)Math.Ceiling((p.OffersUntil - DateTime.UtcNow).TotalSeconds),
                ["Packages"] = new JArray(p.Offers.Select(o => OfferData(p, o.Key, o.Value))),
            };
        }

        private static JObject OfferData(Player p, string id, Offer offer)
        {
            var package = new StorePackage { Id = id, Name = offer.Ability, Content = offer.Ability, Amount = offer.Amount, PriceType = 1 };
            string unit = p.Equipped.FirstOrDefault(e => e.Value.Contains(offer.Ability)).Key;
            return PackageData(package, offer.Price, "Ability", MonsterUnits.Contains(unit));
        }

        // Everything a login answers about the player (LoginResponse's members).
        private JObject LoginData(Player p)
        {
            var locked = p.Locked.Where(l => l.Value > p.Arena).ToList();
            var data = Answer(Status.Ok);
            data["SessionToken"] = p.SessionToken;
            data["PlayerId"] = p.PlayerId;
            data["PublicId"] = p.PublicId;
            data["Name"] = p.Name;
            data["ClientMessage"] = p.ClientMessage;
            data["TimeUntilQuestsRefresh"] = 0;
            data["CurrentArenaMaxRank"] = p.Arena * ArenaRankStep;
            data["PrevArenaMaxRank"] = (p.Arena - 1) * ArenaRankStep;
            data["ArenaUnlocks"] = p.PendingArena > 0 ? ArenaUnlock(p, p.PendingArena) : null;
            data["ClientVariables"] = new JObject { ["CrownChestMaxPoints"] = CrownChestMaxPoints, ["IsStaticJoysticks"] = false };
            data["Items"] = Items(p);
            data["Chests"] = ArmyChests(p);
            data["PlayerData"] = PlayerData(p);
            data["EquippedItems"] = EquippedItems(p);
            data["UnlockedItems"] = new JArray();
            data["Units"] = new JArray(p.Units.Concat(p.Locked.Where(l => l.Value <= p.Arena).Select(l => l.Key)));
            data["LockedUnits"] = new JObject(locked.Select(l => new JProperty(l.Key, l.Value)));
            data["LockedItems"] = new JObject();
            data["IapStore"] = Store(IapStore);
            data["CoinsStore"] = Store(CoinsStore);
            data["ChestsStore"] = Store(ChestsStore);
            data["SpecialOffersStore"] = SpecialOffers(p);
            data["FreeChest"] = FreeChest(p);
            data["CrownChest"] = CrownChest(p);
            data["MonsterChest"] = MonsterChest(p);
            data["MaxUpgradeLevels"] = new JObject { ["Common"] = 13, ["Rare"] = 8, ["Legendary"] = 5 };
            data["TutorialLobbyPhase"] = p.LobbyPhase;
            data["TutorialGamePhase"] = p.GamePhase;
            data["HasLGChest"] = p.HasLootGoblinChest;
            data["Timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            data["Social"] = new JObject
            {
                ["InviteFriendUrl"] = Url + "invite/" + p.PublicId,
                ["OnlineFriends"] = p.Friends.Select(FindPlayer).Count(f => f != null && StatusOf(f) != FriendStatus.Offline),
                ["PendingFriendRequests"] = p.FriendRequests.Count,
            };
            data["IsFirstLogin"] = p.IsFirstLogin;
            data["FutureNotifications"] = new JArray(FutureNotifications.Select(n => JObject.FromObject(n)));
            return data;
        }

        // The promotional popups a login carries, once: their images at the addresses they were given, else at this
        // server's address (a blank image there), a DirectIap one's IAP
        // package (its IapData names the package), and a reward's coins and gems credited now, answered as the balances
        // before and after it.
        private JArray PromotionalPopups(Player p)
        {
            foreach (var popup in p.PromotionalPopups)
            {
                string images = "promo/" + (string)popup["Id"] + "/";
                foreach (var (field, file, size) in new[] { ("BackgroundImageUrl", "background.png", (640, 960)), ("ButtonImageUrl", "button.png", (320, 96)) })
                {
                    if (popup[field] != null)
                        continue; // the popup's own address, kept
                    _promotionImages[images + file] = size;
                    popup[field] = Url + images + file;
                }
                if (popup["IapData"] is JValue package) popup["IapData"] = Store(IapStore.Where(x => x.Id == (string)package)).First;
                if (popup["Reward"] is JObject reward)
                {
                    reward["PrevCoins"] = p.Cash;
                    reward["PrevGems"] = p.Gems;
                    reward["Coins"] = p.Cash += (int?)reward["Coins"] ?? 0;
                    reward["Gems"] = p.Gems += (int?)reward["Gems"] ?? 0;
                }
            }
            var popups = new JArray(p.PromotionalPopups);
            p.PromotionalPopups.Clear();
            return popups;
        }

        // The popups' images this server serves (path -> width and height).
        private readonly Dictionary<string, (int width, int height)> _promotionImages = new Dictionary<string, (int width, int height)>();

        // What reaching an arena unlocked: its units (with their abilities) and map.
        private JObject ArenaUnlock(Player p, int arena)
        {
            var units = LockedUnits.Where(l => l.Value == arena).Select(l => l.Key).ToArray();
            return new JObject
            {
                ["NewArena"] = arena, ["NewMapId"] = arena <= 4 ? new[] { "District_13", "Down_Town", "Irem", "No_Limits" }[arena - 1] : null,
                ["Roles"] = new JArray(units), ["Items"] = new JArray(), ["EquippedItems"] = new JArray(),
            };
        }

        private static JObject Answer(Status status, string error = null) => new JObject { ["StatusCode"] = (int)status, ["Error"] = error };

        #endregion
    }
}
