/*
 * The result of an upgrade: the ability id, its new byte level and amount, updated player and
 * upgrade data, and missing resources. It also carries the army chest list and the prize chest
 * list.
 */
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class UpgradeItemResponse : BaseResponse {

        public AbilityType Id { get; set; }

        public byte CurrentLevel { get; set; }

        public int CurrentAmount { get; set; }

        public PlayerData PlayerData { get; set; }

        public UpgradeData UpgradeData { get; set; }

        public MissingResources MissingResources { get; set; }

        public ArmyChestData[] Chests { get; set; }

        public ArmyChestData[] PrizeChests { get; set; }
    }
}
