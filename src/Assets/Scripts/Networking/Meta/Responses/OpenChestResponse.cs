/*
 * The base result of opening a chest: the chest data, updated player data, newly unlocked
 * abilities, and, per unit type, the armory items unlocked. The crown, free and monster chest
 * results extend it.
 */
using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.UI.PromotionalPopup;
using Assets.Scripts.Units;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class OpenChestResponse : BaseResponse {
        public ChestData ChestData { get; set; }

        public PlayerData PlayerData { get; set; }

        public AbilityType[] UnlockedItems { get; set; }

        public Dictionary<UnitType, ArmoryItemData[]> UnlockedUnit { get; set; }
    }
}
