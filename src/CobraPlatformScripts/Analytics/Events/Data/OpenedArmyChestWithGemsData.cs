using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Data
{
    // A slot chest opened early by paying gems: which slot, what it cost and how long it still had to unlock.
    [Skip]
    public class OpenedArmyChestWithGemsData
    {
        public int Index
        {
            get; set;
        }

        public int PaidGems
        {
            get; set;
        }

        public int RemainingTime
        {
            get; set;
        }
    }
}
