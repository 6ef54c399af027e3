using System;
using Assets.Scripts.Networking.Meta.Types;

namespace Assets.Scripts.Utils
{
    public static class ChestUtil
    {
        // The chest type a store package item names ("Epic", "EpicChest", "epic_chest"...); None if it names no chest.
        public static ChestType ServerChestStringToChestType(string serverChestType)
        {
            if (string.IsNullOrEmpty(serverChestType))
            {
                return ChestType.None;
            }

            string name = serverChestType.Replace("_", string.Empty);
            if (name.EndsWith("Chest", StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - "Chest".Length);
            }

            ChestType chestType;
            return Enum.TryParse(name, true, out chestType) ? chestType : ChestType.None;
        }
    }
}
