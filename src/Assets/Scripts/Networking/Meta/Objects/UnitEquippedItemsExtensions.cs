using System.Linq;
using Assets.Scripts.Units;

namespace Assets.Scripts.Networking.Meta.Objects {

    public static class UnitEquippedItemsExtensions {

        // True when the array holds equipped items for the unit type.
        public static bool Contains(this UnitEquippedItems[] equippedItems, UnitType unitType) {
            return equippedItems != null && equippedItems.Any(items => items != null && items.UnitType == unitType);
        }
    }
}
