/*
 * Builds the ordered rows for the leaderboard table from the server's top list, the players ranked
 * just above and below the local player, and the local player's overall place. The top list always
 * becomes places 1 to N. If the local player is ranked and appears in the top list, rows from the
 * below list are added, and the local row can move up past rows with no more points. If the player
 * is ranked but not in the top list, a divider is added, then the nearest players above, the local
 * player and the players below, each numbered from the player's place. The view reads Table in
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Networking.Meta.Objects;
using UnityEngine;


namespace Cobra.Scripts.UI.Leaderboards
{
    public class LeaderboardsSortedData
    {
        #region Properties

        public bool PlayerInLeaderboards { get; private set; }

        private int LocalPlayerIndexInTable { get; set; }

        public IList<LeaderboardsRowData> Table { get; private set; }

        #endregion

        #region Constructor

        public LeaderboardsSortedData(PublicPlayerData[] playersData, PublicPlayerData[] aboveRelativePlayers, PublicPlayerData[] belowRelativePlayers, PublicPlayerData localPlayerData, int positionTakenByLocalPlayer)
        {
            CreateTopTable(playersData);

            // A negative position means the player is unranked. The table then holds only the top
            // list, and no row is marked as the local player.
            if (positionTakenByLocalPlayer < 0)
            {
                PlayerInLeaderboards = false;
                return;
            }

            var localPlayerIndex = GetLocalPlayerIndexInTop(playersData, localPlayerData.PublicId);
            bool isLocalPlayerInTop = localPlayerIndex >= 0;

            // Places in the top list run from 1 to its length, so this is also its last place.
            int lastTakenPlaceInTop = playersData.Length;

            // Missing relative lists are treated as empty, so the helpers can use Length and sort
            // without null checks.
            if (aboveRelativePlayers == null)
            {
                aboveRelativePlayers = new PublicPlayerData[0];
            }

            if (belowRelativePlayers == null)
            {
                belowRelativePlayers = new PublicPlayerData[0];
            }

            if (isLocalPlayerInTop)
            {
                LocalPlayerIndexInTable = localPlayerIndex;
                AddBelowRelativesToTable (lastTakenPlaceInTop, positionTakenByLocalPlayer, belowRelativePlayers);
                TryRepositionLocalPlayer(localPlayerData);
            }
            else
            {
                LocalPlayerIndexInTable = AddLocalPlayerAndRelativesToTable (lastTakenPlaceInTop, positionTakenByLocalPlayer, localPlayerData, aboveRelativePlayers, belowRelativePlayers);
            }

            // Exactly one row is marked as the local player, and the view uses it for the frozen
            // rows.
            Table [LocalPlayerIndexInTable].IsLocalPlayer = true;
            PlayerInLeaderboards = true;
        }

        #endregion

        /// <summary>
        /// Adds only the entries that fall past the end of the top list. For example, with a top of
        /// 10, the player in 8th place and 5 players below, 5 - (10 - 8) = 3. The last 3 entries of
        /// the below list, sorted by rank in descending order, are added as places 11, 12 and 13.
        /// The result is 5 rows after the local player.
        /// </summary>
        private void AddBelowRelativesToTable(int lastTakenPosition, int positionTakenByLocalPlayer, PublicPlayerData[] bottomRelativePlayers)
        {
            int localPlayerPositionInTableFromBottomOfTable = Mathf.Max (0, bottomRelativePlayers.Length - (lastTakenPosition - positionTakenByLocalPlayer) );

            var sortedBottom = bottomRelativePlayers.OrderByDescending (p => p.Rank).ToArray ();

            int currentTakenPlace = lastTakenPosition + 1;
            for (int playerIndex = sortedBottom.Length - localPlayerPositionInTableFromBottomOfTable; playerIndex < sortedBottom.Length; playerIndex++) 
            {
                PublicPlayerData playerData = sortedBottom [playerIndex];
                var rowData = new LeaderboardsRowData (currentTakenPlace, playerData.Name, playerData.Arena, playerData.Rank);
                Table.Add (rowData);
                currentTakenPlace++;
            }
        }

        private int AddLocalPlayerAndRelativesToTable(int lastTakenPlaceInTop, int positionTakenByLocalPlayer, PublicPlayerData localPlayerData, PublicPlayerData[] topRelativePlayers, PublicPlayerData[] bottomRelativePlayers)
        {
            // This is how many players above are shown. It is capped both by the gap after the top
            // list and by the length of the list. For example, with a top of 10, the player in
            // 15th place and 3 players above, min(4, 3) = 3, so places 12, 13 and 14 are shown.
            int localPlayerPositionInTableFromTopOfTable = Mathf.Min (positionTakenByLocalPlayer - 1 - lastTakenPlaceInTop, topRelativePlayers.Length);

            var sortedTop = topRelativePlayers.OrderByDescending (p => p.Rank).ToArray ();


            int currentTakenPlaceInLeaderboards = positionTakenByLocalPlayer - localPlayerPositionInTableFromTopOfTable;

            // The divider is only added when there are rows above the player. With the player in
            // 11th place the count is 0, so the local row follows the top list directly.
            if (localPlayerPositionInTableFromTopOfTable > 0 )
            {
                LeaderboardsRowData dividerRow = new LeaderboardsRowData (isDivider: true);
                Table.Add (dividerRow);
            }

            for (int playerIndex = 0; playerIndex < localPlayerPositionInTableFromTopOfTable; playerIndex++) 
            {
                // Takes the last entries of the descending sort, which are the players with the
                // lowest rank and so the nearest ones above the local player.
                PublicPlayerData playerData = sortedTop [sortedTop.Length - localPlayerPositionInTableFromTopOfTable + playerIndex];
					
                var rowData = new LeaderboardsRowData(currentTakenPlaceInLeaderboards, playerData.Name, playerData.Arena, playerData.Rank);
                Table.Add(rowData);

                currentTakenPlaceInLeaderboards++;
            }

            var localPlayerRowData = new LeaderboardsRowData(positionTakenByLocalPlayer, localPlayerData.Name, localPlayerData.Arena, localPlayerData.Rank);

            Table.Add (localPlayerRowData);
            int localPlayerIndex = Table.Count - 1;

            var sortedBottom = bottomRelativePlayers.OrderByDescending (p => p.Rank).ToArray ();

            int currentTakenPlace = positionTakenByLocalPlayer + 1;
            for (int playerIndex = 0; playerIndex < sortedBottom.Length; playerIndex++) 
            {
                PublicPlayerData playerData = sortedBottom [playerIndex];
                var rowData = new LeaderboardsRowData (currentTakenPlace, playerData.Name, playerData.Arena, playerData.Rank);
                Table.Add (rowData);
                currentTakenPlace++;
            }

            return localPlayerIndex;
        }

        private int GetLocalPlayerIndexInTop (PublicPlayerData[] playersData, string localPlayerId)
        {
            // Hyphens are removed from the local id only, and the top list's ids are compared as
            // they are.
            localPlayerId = localPlayerId.Replace ("-", string.Empty);

            int providedLocalPlayerIndexInTop = -1;
            for (int i = 0; i < playersData.Length; i++) 
            {
                if (playersData [i].PublicId == localPlayerId)
                {
                    providedLocalPlayerIndexInTop = i;
                    break;
                }
            }

            return providedLocalPlayerIndexInTop;
        }

        /// <summary>
        /// Fills Table in the given order and numbers it from 1. Every other step appends to this
        /// list or reorders it.
        /// </summary>
        private void CreateTopTable(PublicPlayerData[] topPlayersData)
        {
            Table = new List<LeaderboardsRowData> (topPlayersData.Length);

            for (int i = 0; i < topPlayersData.Length; i++) 
            {
                var data = topPlayersData[i];
                Table.Add(new LeaderboardsRowData(i+1, data.Name, data.Arena, data.Rank));
            }
        }

        /// <summary>
        /// Moves the local row up while the row above has points less than or equal to the local
        /// rank, and swaps their places each time. For example, if the local row is at index 3 (4th
        /// place) with 500 points and index 2 has 480, they swap and the local row becomes 3rd
        /// place. Ties therefore rank the local player higher.
        /// </summary>
        private void TryRepositionLocalPlayer(PublicPlayerData localPlayerData)
        {
            if (LocalPlayerIndexInTable <= 0)
            {
                return;
            }

            var nextRowData = Table[LocalPlayerIndexInTable - 1];
            while (nextRowData.Points <= localPlayerData.Rank && LocalPlayerIndexInTable > 0)
            {
                var currentRowData = Table[LocalPlayerIndexInTable];
                currentRowData.TakenPlace = currentRowData.TakenPlace - 1;
                nextRowData.TakenPlace = nextRowData.TakenPlace + 1;

                Table[LocalPlayerIndexInTable] = nextRowData;
                Table[LocalPlayerIndexInTable-1] = currentRowData;
                LocalPlayerIndexInTable = LocalPlayerIndexInTable - 1;

                // The index is clamped at 0, so the read stays in range once the row reaches the
                // top. The loop condition then stops the loop.
                nextRowData = Table[Mathf.Max(0,LocalPlayerIndexInTable-1)];
            }
        }
    }
}
