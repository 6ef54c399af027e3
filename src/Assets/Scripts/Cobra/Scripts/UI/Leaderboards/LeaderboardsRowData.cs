/*
 * Holds one leaderboard row: a divider when built from the flag alone, or otherwise a player entry
 * that LeaderboardsSortedData builds and the screen view renders.
 */
namespace Cobra.Scripts.UI.Leaderboards
{
    public class LeaderboardsRowData
    {
        public LeaderboardsRowData(bool isDivider)
        {
            IsDividerRow = isDivider;
        }

        public LeaderboardsRowData(int takenPlace, string nickname, int arena, int points)
        {
            TakenPlace = takenPlace;
            Nickname = nickname;
            Arena = arena;
            Points = points;
        }

        public bool IsDividerRow { get; private set; }

        /// <summary>
        /// Settable so that LeaderboardsSortedData can renumber places when it moves the local
        /// player's row.
        /// </summary>
        public int TakenPlace { get; set; }

        public string Nickname { get; private set; }

        public int Arena { get; private set; }

        public int Points { get; private set; }

        public bool IsLocalPlayer { get; set; }
    }
}
