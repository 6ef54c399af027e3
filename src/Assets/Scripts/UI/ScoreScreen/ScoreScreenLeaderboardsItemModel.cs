/*
 * Holds one leaderboard row: unit type, nickname, score and whether it belongs to the local
 * player, all set once in the constructor.
 */
using Assets.Scripts.Units;

namespace Assets.Scripts.UI.ScoreScreen
{
    public class ScoreScreenLeaderboardsItemModel
    {
        public ScoreScreenLeaderboardsItemModel(UnitType unitType, string nickname, int score, bool isLocalPlayer)
        {
            Unit = unitType;
            Nickname = nickname;
            Score = score;
            IsLocalPlayer = isLocalPlayer;
        }

        public UnitType Unit { get; private set; }

        public string Nickname { get; private set; }

        public int Score { get; private set; }

        public bool IsLocalPlayer { get; private set; }

    }
}
