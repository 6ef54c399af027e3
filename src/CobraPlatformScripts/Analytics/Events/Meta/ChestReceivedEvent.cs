/*
 * Reports a chest being received as "Chest_Receive": the slot chest type, flags for whether a
 * monster chest and a crown chest were received, the count of available slot chests and the
 * player's crown points.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Meta
{
    [Skip]
    public class ChestReceivedEvent : CobraAbstractPlayerEvent
    {
        public ChestReceivedEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Chest_Receive"; }
        }

        public string SlotChestType
        {
            get; set;
        }

        public bool DidReceiveMonsterChest
        {
            get; set;
        }

        public bool DidReceiveCrownChest
        {
            get; set;
        }

        public int AvailableSlotChests
        {
            get; set;
        }

        /// <summary>
        /// Defaults to 0 if the caller does not set it.
        /// </summary>
        public int CrownPoints
        {
            get; set;
        }
    }
}
