namespace Assets.Scripts.UI.RoundEnd.New
{
    // The local player's round statistics the score screen's stats popup shows.
    public class RoundStatsData
    {
        public int LocalPlayerPosition { get; set; }

        public int AverageRank { get; set; }

        public int TeamRank { get; set; }

        public int MyClass { get; set; }

        public int AverageTeamClass { get; set; }

        public int AverageArmyClass { get; set; }

        public int AverageMonsterClass { get; set; }

        // The part of the round the player played, 0 to 1
        public float RelativePlayTime { get; set; }

        public int MaximumPlayTimeSecs { get; set; }

        public bool IsLocalPlayerWin { get; set; }
    }
}
