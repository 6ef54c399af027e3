/*
 * Connects the leaderboard screen view to the top bar and the meta server. When the top bar
 * switches to the leaderboard screen, the view is shown. The view then raises TabSwitched, and the
 * controller clears the table, turns on the loader and requests the global leaderboard. The
 * response is turned into a LeaderboardsSortedData, with the local player's own state, and handed
 * back to the view for display. Subscriptions are made when the view wakes and starts, and they
 * are removed when it is destroyed.
 */
using Analytics.Events.Objects;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Tutorial;
using Assets.Scripts.UI.MetaTopBar;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;

namespace Cobra.Scripts.UI.Leaderboards
{
    public class LeaderboardsScreenController : BaseScreenController
    {
        #region Properties

        private LeaderboardsScreenView View { get; set; }

        #endregion

        #region Constructor

        public LeaderboardsScreenController(LeaderboardsScreenView view) : base(view)
        {
            View = view;
        }

        #endregion

        #region BaseScreenController overrides

        protected override void OnViewAwoke()
        {
            // Removing the handler before adding it keeps a single subscription, even if the view
            // wakes more than once.
            base.OnViewAwoke();
            View.TabSwitched -= OnViewTabSwitched;
            View.TabSwitched += OnViewTabSwitched;
        }

        protected override void OnViewStarted()
        {
            base.OnViewStarted();

            // The view starts hidden, and only the top bar switching to the leaderboard screen
            // shows it.
            View.Hide();
            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeMetaScreen;
            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeMetaScreen;
        }

        protected override void OnViewDestroyed()
        {
            base.OnViewDestroyed();

            if (View != null)
            {
                View.TabSwitched -= OnViewTabSwitched;
            }

            if (MonoSingleton<MetaTopBarUIManager>.instance != null)
            {
                MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeMetaScreen;
            }
        }

        #endregion

        private void OnChangeMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
        {
            if (metaScreenType == MetaScreenType.LeaderBoard)
            {
                // While the tutorial is active this passes true as locked, so the view shows its
                // locked text instead of switching tabs, and no request is sent.
                View.Show(TutorialFlowManager.IsTutorialActive);
            }
            else
            {
                View.Hide();
            }
        }

        /// <summary>
        /// Clears the old rows and shows the loader before any request, so stale rows are never
        /// visible while new data loads.
        /// </summary>
        private void OnViewTabSwitched(LeaderboardType leaderboardType)
        {
            View.ClearTablePrefabs();
            View.ClearTable();
            View.SetLoader(true);

            switch (leaderboardType)
            {
                // The Local tab is the only case that sends a request, and that request is for the
                // global leaderboard.
                case LeaderboardType.Local:
                    MetaServerWrapper.GetGlobalLeaderboards(RequestGlobalLeaderboards);
                    break;
            }
        }

        private void RequestGlobalLeaderboards(Response<GetGlobalLeaderboardsResponse> globalLeaderboardsResponse)
        {
            // A response that arrives after the screen has been hidden is dropped without touching
            // the view.
            if (!View.IsVisible)
            {
                return;
            }

            if (!globalLeaderboardsResponse.IsOk)
            {
                Debug.LogError("Can't fetch leaderboards");
                View.SetLoader(false);
                return;
            }

            // Built from the client's own state: its Rank becomes the points column, and its
            // PublicId is matched against the top list.
            var localPlayerData = new PublicPlayerData
            {
                Name = PlayerMetaStateClientManager.PlayerName,
                PublicId = PlayerMetaStateClientManager.PublicId,
                Rank = PlayerMetaStateClientManager.PlayerRank,
                Arena = PlayerMetaStateClientManager.Arena
            };

            GetGlobalLeaderboardsResponse responseData = globalLeaderboardsResponse.ResponseData;
            PublicPlayerData[] playersData = responseData.Leaderboard.Players;
            PublicPlayerData[] aboveRelativePlayers = responseData.Leaderboard.TopRelativePlayers;
            PublicPlayerData[] belowRelativePlayers = responseData.Leaderboard.BottomRelativePlayers;

            // PlayerPosition is the local player's overall place from the server, and a negative
            // value means the player is not ranked.
            var sortedData = new LeaderboardsSortedData (playersData, aboveRelativePlayers, belowRelativePlayers, localPlayerData, responseData.PlayerPosition);

            View.DisplayLeaderboardsTable (sortedData);
            View.SetLoader(false);
        }
    }
}
