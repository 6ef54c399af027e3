/*
 * A session request that sets what one unit type has equipped. The items go as an Equipment array,
 * not as UnitEquippedItems ability slots.
 */
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Units;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class SetEquippedItemsRequest : BaseUserRequest {

        public SetEquippedItemsRequest(string sessionToken) : base(sessionToken) {}

        public UnitType UnitType { get; set; }

        public Equipment[] Equipments { get; set; }
    }
}
