/*
 * Reports a chest unlock as "Chest_Unlock", carrying the chest's slot type, how many slot chests
 * are available and the unlock time, all as plain values set by the caller.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    [Skip]
    public class ChestUnlockedEvent : CobraAbstractPlayerEvent
    {
        public ChestUnlockedEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Chest_Unlock"; }
        }

        public string SlotChestType
        {
            get; set;
        }

        public int AvailableSlotChests
        {
            get; set;
        }

        /// <summary>
        /// Only the integer is stored; its unit is whatever the caller writes.
        /// </summary>
        public int UnlockTime
        {
            get; set;
        }
    }
}
