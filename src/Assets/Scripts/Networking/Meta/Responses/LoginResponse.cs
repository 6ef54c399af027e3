/*
 * The full result of a client login. It holds a SessionToken of the kind BaseUserRequest takes,
 * along with player identity, arena ranks, inventory, equipment and unlock state. It also holds
 * the store sections, chest states, tutorial phases, social data, promotional popups and future
 * notifications.
 */
using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Types;
using Assets.Scripts.UI.PromotionalPopup;
using Assets.Scripts.Units;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class LoginResponse : BaseResponse {

        public string SessionToken { get; set; }

        public string PlayerId { get; set; }

        public string PublicId { get; set; }

        public string Name { get; set; }

        public int TimeUntilQuestsRefresh { get; set; }

        public int CurrentArenaMaxRank { get; set; }

        public int PrevArenaMaxRank { get; set; }

        public ArenaUnlockData ArenaUnlocks;

        public ClientVariables ClientVariables { get; set; }

        public ArmoryItemData[] Items { get; set; }

        public ArmyChestData[] Chests { get; set; }

        public PlayerData PlayerData { get; set; }

        /// <summary>
        /// One entry per unit type, each holding that unit's ability slots. UnlockedItems lists
        /// abilities with their upgrade data, and LockedItems maps locked abilities to an int.
        /// </summary>
        public UnitEquippedItems[] EquippedItems { get; set; }

        public UnlockedItemData[] UnlockedItems { get; set; }

        public UnitType[] Units { get; set; }

        public Dictionary<UnitType, int> LockedUnits { get; set; }

        public Dictionary<AbilityType, int> LockedItems { get; set; }

        public IapStorePackageData[] IapStore { get; set; }

        /// <summary>
        /// The coins and chests sections use the internal package shape with a discount and price
        /// type. IapStore, above, uses the in-app shape with an external code.
        /// </summary>
        public InternalStorePackageData[] CoinsStore { get; set; }

        public InternalStorePackageData[] ChestsStore { get; set; }

        public SpecialOffersStoreData SpecialOffersStore { get; set; }

        public FreeChestData FreeChest { get; set; }

        public CrownChestData CrownChest { get; set; }

        public MonsterChestData MonsterChest { get; set; }

        /// <summary>
        /// Maps each rarity to its highest upgrade level, using the same rarity type that store
        /// content entries use.
        /// </summary>
        public Dictionary<AbilityRarityType, int> MaxUpgradeLevels { get; set; }

        /// <summary>
        /// The tutorial phases arrive here as enums, but UpdateTutorialPhaseRequest sends them as
        /// nullable ints.
        /// </summary>
        public LobbyTutorialPhase TutorialLobbyPhase { get; set; }

        public GameTutorialPhase TutorialGamePhase { get; set; }

        public bool HasLGChest { get; set; }

        public string Version { get; set; }

        public long Timestamp { get; set; }

        public string ClientMessage { get; set; }
        
        //Social
        public SocialData Social { get; set; }
        
        public PromotionalPopupData[] PromotionalPopups { get; set; }

        public bool IsFirstLogin { get; set; }
        
        public bool DUP { get; set; }

        public FutureNotificationData[] FutureNotifications { get; set; }
    }
}
