/*
 * The refreshed chest state: the free, crown and monster chests and the army chest list, in the
 * same types LoginResponse uses.
 */
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class ReprocessChestsResponse : BaseResponse {

        public FreeChestData FreeChest { get; set; }

        public CrownChestData CrownChest { get; set; }

        public MonsterChestData MonsterChest { get; set; }

        public ArmyChestData[] Chests { get; set; }
    }
}
