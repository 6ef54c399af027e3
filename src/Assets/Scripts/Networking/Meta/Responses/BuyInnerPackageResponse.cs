/*
 * The result of an in-game package purchase: the package id, updated player data, granted items,
 * any chest claimed, and the package's new price.
 */
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class BuyInnerPackageResponse : BaseResponse {
        public string PackageId { get; set; }

        public PlayerData PlayerData { get; set; }

        public ArmoryItemData[] Items { get; set; }

        public ClaimChestData ChestData { get; set; }

        public int NewPrice { get; set; }
    }
}
