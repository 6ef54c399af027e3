/*
 * Keeps the client's static copy of the logged-in player's meta state: identity, rank and arena,
 * available and locked units, chest progress, and a saved list of abilities flagged as new. The
 * static constructor loads the saved new-ability list and seeds per-unit flags. It then applies
 * any login response that has already arrived and subscribes to later logins, chest openings and
 * store redemptions. HandleLogin copies the response into the properties, rebuilds chest state,
 * creates ClientInstance, updates the top bar, raises Initialized and starts Appsflyer. The chest
 * and store handlers read ClientInstance, so a successful login must be handled before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Analytics.Events.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using MideRel.Appsflyer;
using MideRel.Appsflyer.ConversionDataProvider;
using MideRel.Extensions;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Networking.Meta.Data
{
	public static class PlayerMetaStateClientManager
	{
		#region Constants

		/// <summary>
		/// PlayerPrefs key under which _newAbilities is stored as JSON; LoadNewAbilities and
		/// SaveNewAbilities must use the same key.
		/// </summary>
		private const string NEW_ABILITIES_PLAYER_PREF_KEY = "NewAbilities";

		#endregion

		#region Delegates

		/// <summary>
		/// wasAdded is true when AddNewAbility flags the ability and false when RemoveNewAbility
		/// clears the flag.
		/// </summary>
		public delegate void NewAbilityModifiedDelegate(AbilityType abilityType, bool wasAdded);

		#endregion

		#region Private properties

		private static FreeChestData _freeChestData;
		private static MonsterChestData _monsterChestData;
		/// <summary>
		/// Crown chest progress; HasStarChest compares its Points with
		/// ClientVariables.CrownChestMaxPoints.
		/// </summary>
		private static CrownChestData _starChestData;
		private static List<ArmyChestData> _armyChestDatas;
		private static ClientVariables _clientVariables;

		/// <summary>
		/// Kept apart from _armyChestDatas.Count because UpdateArmyChestAmount and RemoveArmyChest
		/// change it on their own, so it can differ from the list until the next UpdateChests
		/// resets it.
		/// </summary>
		private static int _armyChestsAmount;

		/// <summary>
		/// Null until LoadNewAbilities runs in the static constructor; every change is written back
		/// through SaveNewAbilities.
		/// </summary>
		private static List<AbilityType> _newAbilities;
		/// <summary>
		/// Abilities whose new flag was cleared; DidRecentlyUnlockedAbility reports each entry once
		/// and removes it.
		/// </summary>
		private static readonly List<AbilityType> _newAbilitesUnlocked = new List<AbilityType>();

		/// <summary>
		/// Holds one entry per UnitType value, each seeded to false by the static constructor.
		/// </summary>
		private static readonly Dictionary<UnitType, bool> _recentlyChangedAbilitiesDictionary = new Dictionary<UnitType, bool>();

		#endregion

		#region Events

		public static event Action Initialized;
		public static event Action PlayerAttributionReceived;

		public static event NewAbilityModifiedDelegate NewAbilityModified;
		public static event Action LockedUnitsChanged;

		#endregion

		#region Getters

		public static string PlayerId { get; private set; }
		public static string PublicId { get; private set; }
		public static string PlayerName { get; private set; }
		public static int PlayerRank { get; private set; }
		public static int MaxRankPoints { get; private set; }
		/// <summary>
		/// Unlike its neighbours this has a public setter; HandleLogin clamps it to at least 0.
		/// </summary>
		public static int PrevMaxRankPoints { get; set; }
		public static int Arena { get; private set; }
		public static string SessionToken { get; private set; }
		public static String AttributionData { get; private set; }
		public static UnitType[] AvailableUnits { get; private set; }
		public static Dictionary<UnitType, int> LockedUnits { get; private set; }
		public static int ArmyChestsAmount
		{
			get { return _armyChestsAmount; }
		}

		public static int CrownChestPoints
		{
			// Requires crown chest data from a login or UpdateCrownChestData, because
			// _starChestData is read without a null check here.
			get { return _starChestData.Points; }
		}

		public static int CrownChestMaxPoints
		{
			get { return _clientVariables.CrownChestMaxPoints; }
		}

		public static PlayerMetaStateManager ClientInstance { get; private set; }

		/// <summary>
		/// Counts chests that can be opened now: the free chest Amount, at most one army chest (the
		/// first whose OpenEndTime is 0 or less, after which the loop stops), plus one each for the
		/// monster and crown chests. Example: free Amount 2, army OpenEndTime values 500, 0 and 0,
		/// monster Wins 3, crown points below max gives 2 + 1 + 1 = 4.
		/// </summary>
		public static int ChestsAvailable
		{
			get
			{
				int total = _freeChestData.Amount;

				for (int i = 0; i < _armyChestDatas.Count; i++)
				{
					if (_armyChestDatas[i].OpenEndTime > 0)
					{
						continue;
					}

					total++;
					break;
				}

				if (HasMonsterChest)
				{
					total++;
				}

				if (HasStarChest)
				{
					total++;
				}

				return total;
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// The saved list must load before HandleLogin, which passes _newAbilities to the top bar.
		/// A login that arrived earlier is applied at once, and the subscriptions below catch later
		/// ones.
		/// </summary>
		static PlayerMetaStateClientManager()
		{
			LoadNewAbilities();
			InitRecentlyChangedAbilitiesDictioanry();

			if (MetaServerWrapper.LoginResponse != null)
			{
				HandleLogin(MetaServerWrapper.LoginResponse);
			}

			MetaServerWrapper.LoggedIn += HandleLogin;
			MetaServerWrapper.OpenedChest += OnOpenedChest;
			MetaServerWrapper.OpenedChestWithGems += OnOpenedChestWithGems;
			StoreManager.InnerStorePackageRedeemed += OnInnerStorePackageRedeemed;
			StoreManager.IapPackageRedeemed += OnIapPackageRedeemed;
		}

		private static void OnIapPackageRedeemed(ProcessTransactionResponse processTransactionResponse)
		{
			// Skips failed transactions and those that carry no chest contents.
			if (!processTransactionResponse.IsOk || processTransactionResponse.ChestData == null || processTransactionResponse.ChestData.ChestData == null)
			{
				return;
			}

			TryAddNewAbilities(processTransactionResponse.ChestData.ChestData.Items);
		}

		private static void OnInnerStorePackageRedeemed(InternalStorePackageData internalStorePackageData, BuyInnerPackageResponse buyInnerPackageResponse,
			global::Analytics.Events.Objects.TriggeredByData triggeredByData)
		{
			if (buyInnerPackageResponse == null || !buyInnerPackageResponse.IsOk || buyInnerPackageResponse.ChestData == null || buyInnerPackageResponse.ChestData.ChestData == null)
			{
				return;
			}

			TryAddNewAbilities(buyInnerPackageResponse.ChestData.ChestData.Items);
		}

		private static void OnOpenedChestWithGems(OpenedArmyChestWithGemsData openedArmyChestWithGemsData, OpenChestResponse openChestResponse)
		{
			// The gem purchase details are ignored, so this is handled exactly like a normal chest
			// opening.
			OnOpenedChest(openChestResponse);
		}

		private static void OnOpenedChest(OpenChestResponse openChestResponse)
		{
			// Runs before the chest is applied to ClientInstance, so the armory check sees the
			// player's items as they were before this chest.
			TryAddNewAbilities(openChestResponse.ChestData.Items);

			ClientInstance.UpdatePlayerData(openChestResponse.PlayerData);
			ClientInstance.UpdateByOpenChestMessage(openChestResponse.ChestData);
		}

		private static void TryAddNewAbilities(Dictionary<AbilityType, int> items)
		{
			// Only the keys matter; an ability counts as new when the armory has no entry for it
			// or its Level is 0. Abilities already flagged are skipped by AddNewAbility.
			foreach (KeyValuePair<AbilityType, int> pair in items)
			{
				ArmoryItemData itemData = ClientInstance.GetArmoryItemDataById(pair.Key);
				if (itemData == null || itemData.Level == 0)
				{
					AddNewAbility(pair.Key);
				}
			}

			// The top bar recounts once after the whole batch, in addition to the per-ability
			// calls from AddNewAbility.
			MetaTopBarNotificationManager.instance.CountNewAbilities(_newAbilities);
		}

		#endregion

		#region Login

		/// <summary>
		/// Builds a login response from local ability metadata. Each UnitType value that has
		/// abilities gets one armory item per ability, with Level index+1, Amount index²×7 and
		/// upgrade Amount 10×index; the third ability (index 2) gets Level 3, Amount 28 and upgrade
		/// Amount 20. The unit equips the index-0 ability of slots 0, 1 and 2, which is null where
		/// the slot has none.
		/// </summary>
		private static LoginResponse FakeLogin()
		{
			Debug.LogError("Login response debug is turned on! This should only happen during development phase");

			var equippedAbilities = new List<UnitEquippedItems>();
			var armoryItems = new List<ArmoryItemData>();
			// Casts 0 through count-1 to UnitType, so it only covers enum values numbered
			// contiguously from zero.
			for (int i = 0; i < Enum.GetValues(typeof(UnitType)).Length; i++)
			{
				UnitType type = (UnitType)i;
				DynamicAbilityMetadata[] abilities = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(type);
				if (abilities == null || abilities.Length == 0)
				{
					continue;
				}

				DynamicAbilityMetadata q = abilities.FirstOrDefault(metadata => metadata.Slot == 0 && metadata.Index == 0);
				DynamicAbilityMetadata w = abilities.FirstOrDefault(metadata => metadata.Slot == 1 && metadata.Index == 0);
				DynamicAbilityMetadata e = abilities.FirstOrDefault(metadata => metadata.Slot == 2 && metadata.Index == 0);
				int index = 0;
				foreach (DynamicAbilityMetadata ability in abilities)
				{
					armoryItems.Add(new ArmoryItemData
					{
						Id = ability.Id,
						Amount = index * index * 7,
						Level = index + 1,
						UpgradeData = new UpgradeData
						{
							Amount = 10 * index,
							Cash = 1000
						}
					});
					index++;
				}

				equippedAbilities.Add(new UnitEquippedItems(type, new[]
				{
					q,
					w,
					e
				}));
			}

			var playerData = new PlayerData
			{
				Cash = 0,
				Gems = 0,
				Rank = 100
			};
			var maxUpgradeLevels = new Dictionary<AbilityRarityType, int>
			{
				{
					AbilityRarityType.Common, 13
				},
				{
					AbilityRarityType.Rare, 8
				},
				{
					AbilityRarityType.Legendary, 5
				}
			};
			var loginResponse = new LoginResponse
			{
				PlayerId = "FakePlayerId",
				Name = "FakePlayer",
				PlayerData = playerData,
				EquippedItems = equippedAbilities.ToArray(),
				Items = armoryItems.ToArray(),
				MaxUpgradeLevels = maxUpgradeLevels,
				UnlockedItems = new List<UnlockedItemData>().ToArray(),
				SessionToken = Guid.NewGuid().ToString()
			};

			return loginResponse;
		}

		private static void HandleLogin(LoginResponse loginResponse)
		{
			// Null or failed responses leave all earlier state unchanged.
			if (loginResponse == null || !loginResponse.IsOk)
			{
				return;
			}

			// Server time is set first so later code that uses DateTimeUtil sees the server clock.
			DateTime serverTime = (loginResponse.Timestamp.FromUnixTimestamp());
			DateTimeUtil.SetUnixDateTime(serverTime);

			PlayerId = loginResponse.PlayerId;
			PublicId = loginResponse.PublicId;
			PlayerName = loginResponse.Name;
			PlayerRank = loginResponse.PlayerData.Rank;
			MaxRankPoints = loginResponse.CurrentArenaMaxRank;
			PrevMaxRankPoints = Mathf.Max(0, loginResponse.PrevArenaMaxRank);
			Arena = loginResponse.PlayerData.Arena;
			SessionToken = loginResponse.SessionToken;
			AvailableUnits = loginResponse.Units;
			LockedUnits = loginResponse.LockedUnits;
			_clientVariables = loginResponse.ClientVariables;

			UpdateChests(loginResponse.FreeChest, loginResponse.MonsterChest, loginResponse.CrownChest, loginResponse.Chests);

			// Replaced on every successful login; WaitForPlayerMetaStateClientManager resolves
			// once this is non-null.
			ClientInstance = new PlayerMetaStateManager(loginResponse.Items, loginResponse.EquippedItems, loginResponse.PlayerData, loginResponse.UnlockedItems);

			MetaTopBarNotificationManager.instance.CountUpgradableAbilites();
			MetaTopBarNotificationManager.instance.CountNewAbilities(_newAbilities);

			// Raised only after ClientInstance and the chest data are set, so handlers can read
			// them.
			Initialized.SafeInvoke();

			InitializeAppsflyer();
		}

		public static IPromise WaitForPlayerMetaStateClientManager(float timeout = 5.0f)
		{
			// Polls until the first login has created ClientInstance, waiting up to timeout
			// (default 5.0).
			return PromiseUtils.WaitForCondition(() => ClientInstance != null, timeout);
		}

		#endregion

		#region Player data updates

		public static void UpdateChests(FreeChestData freeChestData, MonsterChestData monsterChestData,
			CrownChestData crownChestData, ArmyChestData[] armyChestDatas)
		{
			_freeChestData = freeChestData;
			_monsterChestData = monsterChestData;
			_starChestData = crownChestData;
			// A null or empty array becomes an empty list, so other members can iterate it without
			// null checks, and the chest count is reset to the list size.
			_armyChestDatas = !armyChestDatas.IsNullOrEmpty()
					? armyChestDatas.ToList()
					: new List<ArmyChestData>();
			_armyChestsAmount = _armyChestDatas.Count;
		}

		/// <summary>
		/// This and the two methods below create the data object when none exists and otherwise
		/// change it in place, so anyone holding the existing object sees the new values.
		/// </summary>
		public static void UpdateMonsterChestData(int wins, int nextChest)
		{
			if (_monsterChestData == null)
			{
				_monsterChestData = new MonsterChestData
				{
					Wins = wins,
					NextChest = nextChest
				};
			}
			else
			{
				_monsterChestData.Wins = wins;
				_monsterChestData.NextChest = nextChest;
			}
		}

		public static void UpdateCrownChestData(int points, int nextChest)
		{
			if (_starChestData == null)
			{
				_starChestData = new CrownChestData
				{
					Points = points,
					NextChest = nextChest
				};
			}
			else
			{
				_starChestData.Points = points;
				_starChestData.NextChest = nextChest;
			}
		}

		public static void UpdateFreeChestData(int amount, int nextChest)
		{
			if (_freeChestData == null)
			{
				_freeChestData = new FreeChestData
				{
					Amount = amount,
					NextChest = nextChest
				};
			}
			else
			{
				_freeChestData.Amount = amount;
				_freeChestData.NextChest = nextChest;
			}
		}

		public static void RemoveArmyChest(ArmyChestData armyChestData)
		{
			// Does nothing when no army chests are tracked.
			if (_armyChestDatas.IsNullOrEmpty())
			{
				return;
			}

			_armyChestDatas.Remove(armyChestData);
			_armyChestsAmount--;
		}

		public static void UpdateArmyChestAmount(RoundOverPlayerResult roundOverPlayerResult)
		{
			// A round that awards a chest only raises the count; the list of chests is updated
			// only by UpdateChests.
			if (roundOverPlayerResult.ChestType == ChestType.None)
			{
				return;
			}

			_armyChestsAmount++;
		}

		public static int GetChestAmountWithType(ChestType chestType)
		{
			if (chestType == ChestType.Free)
			{
				return _freeChestData != null ? _freeChestData.Amount : 0;
			}

			// Other chest types are counted from matching entries in the army chest list, and a
			// missing list gives 0.
			return _armyChestDatas != null ? _armyChestDatas.Count(chest => chest.ChestType == chestType) : 0;
		}

		public static bool HasStarChest
		{
			get
			{
				if (_starChestData == null || _clientVariables == null)
				{
					return false;
				}

				// Example: Points 10 with CrownChestMaxPoints 10 makes this true, and 9 makes it
				// false.
				return _starChestData.Points >= _clientVariables.CrownChestMaxPoints;
			}
		}

		public static bool HasMonsterChest
		{
			get
			{
				if (_monsterChestData == null)
				{
					return false;
				}

				// Any positive win count means a monster chest is waiting.
				return _monsterChestData.Wins > 0;
			}
		}

		public static bool HasTutorialChest
		{
			get { return !_armyChestDatas.IsNullOrEmpty() && _armyChestDatas.Any(armyChestData => armyChestData.ChestType == ChestType.Tutorial); }
		}

		public static void UpdatePlayerRank(int prevMaxRank, int newRank, int maxRank, int arena)
		{
			PlayerRank = newRank;
			MaxRankPoints = maxRank;
			PrevMaxRankPoints = prevMaxRank;
			Arena = arena;
		}

		public static void UpdateUnlockedUnits(UnitType[] unlockedUnits)
		{
			// When there is nothing to unlock or no locked units are tracked, this returns and
			// LockedUnitsChanged is not raised.
			if (unlockedUnits.IsNullOrEmpty() || LockedUnits.IsNullOrEmpty())
			{
				return;
			}

			// Adds the unlocked units to AvailableUnits and removes each from LockedUnits;
			// removing a unit that is not locked leaves the dictionary unchanged.
			AvailableUnits = AvailableUnits.Concat(unlockedUnits).ToArray();
			foreach (UnitType unitType in unlockedUnits)
			{
				LockedUnits.Remove(unitType);
			}
			LockedUnitsChanged.SafeInvoke();
		}

		#endregion

		#region New Abilities

		private static void InitRecentlyChangedAbilitiesDictioanry()
		{
			Array allUnitTypes = Enum.GetValues(typeof(UnitType));
			foreach (UnitType unitType in allUnitTypes)
			{
				_recentlyChangedAbilitiesDictionary.Add(unitType, false);
			}
		}

		private static void LoadNewAbilities()
		{
			// A missing or empty saved value starts an empty list; otherwise the JSON list is read
			// back.
			string newAbilitiesStr = PlayerPrefs.GetString(NEW_ABILITIES_PLAYER_PREF_KEY, String.Empty);
			if (String.IsNullOrEmpty(newAbilitiesStr))
			{
				_newAbilities = new List<AbilityType>();
				return;
			}

			_newAbilities = MideRel.Utils.JsonUtil.Deserialize<List<AbilityType>>(newAbilitiesStr);
		}

		/// <summary>
		/// Returns false when the ability is not flagged. Otherwise it moves the ability to the
		/// recently unlocked list, updates the top bar, saves, and raises NewAbilityModified with
		/// false.
		/// </summary>
		public static bool RemoveNewAbility(AbilityType ability)
		{
			if (!_newAbilities.Contains(ability))
			{
				return false;
			}

			_newAbilities.Remove(ability);
			_newAbilitesUnlocked.Add(ability);
			MetaTopBarNotificationManager.instance.NewAbilityRemoved(ability);

			SaveNewAbilities();

			if (NewAbilityModified != null)
			{
				NewAbilityModified(ability, false);
			}

			return true;
		}

		/// <summary>
		/// Needs ClientInstance to be set. An ability is upgradeable when it is owned, not at max
		/// level, and has at least the upgrade Amount; Amount 12 against UpgradeData.Amount 10
		/// gives true.
		/// </summary>
		public static bool IsAbilityUpgradeable(AbilityType abilityType)
		{
			ArmoryItemData itemData = ClientInstance.GetArmoryItemDataById(abilityType);
			if (itemData == null)
			{
				return false;
			}

			if (itemData.UpgradeData == null)
			{
				Debug.LogError("itemData.UpgradeData is null for " + abilityType);
				return false;
			}

			return !itemData.IsMaxLevel && itemData.Amount >= itemData.UpgradeData.Amount;
		}

		private static void SaveNewAbilities()
		{
			// The whole list is rewritten on each change, and PlayerPrefs.Save writes it to disk
			// right away.
			PlayerPrefs.SetString(NEW_ABILITIES_PLAYER_PREF_KEY, MideRel.Utils.JsonUtil.Serialize(_newAbilities));
			PlayerPrefs.Save();
		}

		private static void AddNewAbility(AbilityType ability)
		{
			// Flagging the same ability twice does nothing, so no duplicate notification or event
			// is raised.
			if (_newAbilities.Contains(ability))
			{
				return;
			}

			_newAbilities.Add(ability);

			SaveNewAbilities();

			MetaTopBarNotificationManager.instance.NewAbilityAdded(ability);

			if (NewAbilityModified != null)
			{
				NewAbilityModified(ability, true);
			}
		}

		public static bool IsAbilityFlaggedAsNew(AbilityType abilityType)
		{
			return _newAbilities.Contains(abilityType);
		}

		/// <summary>
		/// Reading this clears the entry: the first call after RemoveNewAbility returns true, and
		/// later calls return false.
		/// </summary>
		public static bool DidRecentlyUnlockedAbility(AbilityType abilityType)
		{
			bool result = _newAbilitesUnlocked.Contains(abilityType);
			_newAbilitesUnlocked.Remove(abilityType);
			return result;
		}
		#endregion

		#region New Abilities for unit info

		public static void SetRecentlyChangedAbilityForUnit(UnitType unitType, bool recentlyChangedAbility)
		{
			if (!_recentlyChangedAbilitiesDictionary.ContainsKey(unitType))
			{
				_recentlyChangedAbilitiesDictionary.Add(unitType, recentlyChangedAbility);
			}
			else
			{
				_recentlyChangedAbilitiesDictionary[unitType] = recentlyChangedAbility;
			}
		}

		public static void ClearRecentlyChangedAbilities()
		{
			// The keys are copied to a list so the dictionary is not changed while its live key
			// collection is being enumerated.
			foreach (UnitType unitType in _recentlyChangedAbilitiesDictionary.Keys.ToList())
			{
				_recentlyChangedAbilitiesDictionary[unitType] = false;
			}
		}

		public static bool DidRecentlyChangeAbilityForUnit(UnitType unitType)
		{
			// Unit types with no entry report false.
			return _recentlyChangedAbilitiesDictionary.ContainsKey(unitType) && _recentlyChangedAbilitiesDictionary[unitType];
		}

		#endregion

		#region Appsflyer

		/// <summary>
		/// Called at the end of each successful login. Setup errors are caught and logged, so they
		/// do not escape HandleLogin.
		/// </summary>
		public static void InitializeAppsflyer()
		{
			try
			{
				Debug.Log("Starting appsflyer");
				IAppsFlyerProvider appsFlyerProvider = StaticConfigurationManager.AppsflyerConfiguration.GetAppsFlyerProvider();
				var appsflyerManager = new AppsflyerManager(appsFlyerProvider);
				appsflyerManager.Initialize();

				// The conversion callback is registered before the request is sent, so the reply
				// is handled when it arrives.
				appsflyerManager.ProcessConversionData(OnAppsflyerCallback);
				appsflyerManager.SendConversionDataRequest();
			}
			catch (Exception exception)
			{
				Debug.LogErrorFormat("Failed to initialize Appsflyer:\n{0}", exception);
			}
		}

		private static void OnAppsflyerCallback(AppsflyerConversionData appsflyerConversionData)
		{
			// On an error, AttributionData keeps its earlier value and PlayerAttributionReceived
			// is not raised.
			if (appsflyerConversionData.IsError)
			{
				Debug.LogErrorFormat("Appsflyer returned an error:\n{0}", appsflyerConversionData.Error);
				return;
			}

			Debug.LogFormat("Appsflyer returned:\n{0}", appsflyerConversionData.RawConversionData);
			AttributionData = appsflyerConversionData.RawConversionData;
			PlayerAttributionReceived.SafeInvoke();
		}

		#endregion
	}
}
