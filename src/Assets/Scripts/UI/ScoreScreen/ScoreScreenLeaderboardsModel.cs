/*
 * Turns a RoundOverData into what the score screen shows: round statistics, the winner side, and
 * two leaderboards. The private constructor copies the statistics, works out whether the local
 * player was a monster and whether they fall outside the top army places, then builds the army
 * board with at most four rows and the monster board with one row per entry. Order matters:
 * LocalPlayerWasMonster and LocalPlayerNotInPrizedArmyList are set before CreateArmyLeaderboards,
 * which reads them. Both builders write LocalPlayerPosition, and the monster builder runs last.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.UI.RoundEnd;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;

namespace Assets.Scripts.UI.ScoreScreen
{
    public class ScoreScreenLeaderboardsModel
    {
        private int POSITIONS_REWARDED_BY_STARS = 3;

        private int STARS_AMOUNT_FOR_UNREWARDED_POSITION = 1;

        /// <summary>
        /// Length of the army board array; unused slots stay null.
        /// </summary>
        private int MAX_ARMY_LEADERBOARDS_ITEMS_AMOUNT = 4;

        /// <summary>
        /// Index of the last army row, where a local player ranked below the top three is shown.
        /// </summary>
        private int NOT_PRIZED_PLACE_LIST_ITEM_INDEX = 3;

        private ScoreScreenLeaderboardsModel(RoundOverData roundOverData)
        {
            DamageDone = roundOverData.TotalDamage;
            Deaths = (int)roundOverData.LocalData.DeathAmount;
            DamageAbsorbed = roundOverData.TotalDamageAbsorbed;
            FreezeTime = roundOverData.TotalFreezeAndStunInSeconds;
            // Subtracts DelayScoreScreen from TimeToNextRound, so 20 and 5 give 15.
            TimeToNextRound = roundOverData.TimeToNextRound - roundOverData.DelayScoreScreen;
            WinnerType = roundOverData.DidMonstersWin ? RoundWinnerType.Monster : RoundWinnerType.Army;
            WinnerType = roundOverData.DidMonstersWin ? RoundWinnerType.Monster : RoundWinnerType.Army;
            DidMyTeamWin = roundOverData.DidMyTeamWin;
            LocalPlayerWasMonster = PlayerControllerClient.Me != null && PlayerControllerClient.Me.LastUnitType.IsMonsterUnitType();
            LocalPlayerUnitType = roundOverData.LocalData.UnitType;
            // True only for a non-monster local player with data whose rank position is above 3,
            // so position 4 or lower.
            LocalPlayerNotInPrizedArmyList = !roundOverData.LocalData.IsNull && roundOverData.LocalPlayerRankPosition > NOT_PRIZED_PLACE_LIST_ITEM_INDEX && !LocalPlayerWasMonster;
            ArmyLeaderboards = CreateArmyLeaderboards(roundOverData.TopArmyData, roundOverData.LocalData, roundOverData.LocalPlayerRankPosition, LocalPlayerWasMonster);
            MonstersLeaderboards = CreateMonstersLeaderboards(roundOverData.TopMonstersData, roundOverData.TopMonsterPlayerIds, LocalPlayerWasMonster);
        }

        public static ScoreScreenLeaderboardsModel FromRoudOverData(RoundOverData roundOverData)
        {
            return new ScoreScreenLeaderboardsModel(roundOverData);
        }

        private ScoreScreenLeaderboardsItemModel[] CreateArmyLeaderboards(PlayerScoreData[] armyTopData, PlayerScoreData localPlayerData, int localPlayerPosition, bool playerWasMonster)
        {
            // Position is one-based here: slot i belongs to the local player when i equals
            // position minus 1.
            LocalPlayerPosition = localPlayerPosition;

            var leaderboardsData = new ScoreScreenLeaderboardsItemModel[MAX_ARMY_LEADERBOARDS_ITEMS_AMOUNT];
            // Copies at most four top entries; if fewer arrive, the remaining slots stay null.
            for (int i = 0; i < armyTopData.Length; i++)
            {
                if (i > leaderboardsData.Length - 1)
                {
                    break;
                }

                bool isLocalPlayer = (i == localPlayerPosition - 1) && !playerWasMonster;
                // The local player's own data replaces the top-list entry in their slot, and that
                // row is marked as local.
                var playerData = isLocalPlayer ? localPlayerData : armyTopData[i];

                var item = new ScoreScreenLeaderboardsItemModel(playerData.UnitType, playerData.Name, (int)playerData.Score, isLocalPlayer);
                leaderboardsData[i] = item;
            }

            if (playerWasMonster)
            {
                return leaderboardsData;
            }

            // A local player ranked 4th or lower takes the last slot; at position 7 with five top
            // entries, slots 0 to 2 keep the top three and slot 3 shows the local player.
            if (LocalPlayerNotInPrizedArmyList)
            {
                var item = new ScoreScreenLeaderboardsItemModel(localPlayerData.UnitType, localPlayerData.Name, (int)localPlayerData.Score, true);
                leaderboardsData[NOT_PRIZED_PLACE_LIST_ITEM_INDEX] = item;
            }

            return leaderboardsData;
        }

        private ScoreScreenLeaderboardsItemModel[] CreateMonstersLeaderboards(PlayerScoreData[] monsterTopData, string[] topMonsterIds, bool playerWasMonster)
        {
            var leaderboardsData = new ScoreScreenLeaderboardsItemModel[monsterTopData.Length];
            for (int i = 0; i < monsterTopData.Length; i++)
            {
                var data = monsterTopData[i];
                // Rows are matched to the local player by id, so topMonsterIds must have at least
                // as many entries as monsterTopData, and a match counts only when the player was a
                // monster.
                var isLocalPlayer = topMonsterIds[i] == PlayerMetaStateClientManager.PlayerId && playerWasMonster;

                if (isLocalPlayer)
                {
                    // Stores the loop index i as the position.
                    LocalPlayerPosition = i;
                }

                leaderboardsData[i] = new ScoreScreenLeaderboardsItemModel(data.UnitType, data.Name, (int)data.Score, isLocalPlayer);
            }

            return leaderboardsData;
        }

        public float TimeToNextRound { get; private set; }

        public RoundWinnerType WinnerType { get; private set; }

        public ScoreScreenLeaderboardsItemModel[] ArmyLeaderboards { get; private set; }

        public ScoreScreenLeaderboardsItemModel[] MonstersLeaderboards { get; private set; }

        public bool LocalPlayerNotInPrizedArmyList { get; private set; }

        public bool LocalPlayerWasMonster { get; private set; }

        public int DamageDone { get; private set; }

        public int Deaths { get; private set; }

        public int GainedStars { get; private set; }

        public int DamageAbsorbed { get; private set; }

        public int FreezeTime { get; private set; }

        public int LocalPlayerPosition { get; private set; }

        public bool DidMyTeamWin { get; private set; }

        public UnitType LocalPlayerUnitType { get; private set; }
    }
}
