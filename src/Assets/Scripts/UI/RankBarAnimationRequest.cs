namespace Assets.Scripts.UI
{
    // How the top bar's rank bar moves after a round: from the current rank to the new one, crossing into the
    // next (or back into the previous) arena when the arena's max rank changes.
    public class RankBarAnimationRequest
    {
        public float AnimationDuration { get; set; }

        public int CurrentRank { get; set; }

        public int NewRank { get; set; }

        public int CurrentPrevArenaMax { get; set; }

        public int CurrentArenaMax { get; set; }

        public int NewPrevArenaMax { get; set; }

        public int NewArenaMax { get; set; }

        public bool IsLeveledUp
        {
            get { return NewArenaMax > CurrentArenaMax; }
        }

        public bool IsLeveledDown
        {
            get { return NewArenaMax < CurrentArenaMax; }
        }
    }
}
