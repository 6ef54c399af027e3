/*
 * Drives the end-of-round score screen, moving between a leaderboards page and a rewards page on
 * its view and pushing the round's rewards into the player's meta state. It hooks the static
 * RoundEndEventsListener events and the view's swipe, click and state events when the view wakes,
 * and unhooks them when it is destroyed. A leaderboards model resets the view and starts on the
 * leaderboards page; a rewards model is applied and a timer then shows the rewards page. Swipes,
 * clicks and a second timer switch pages through animator parameters. The top bar and crown chest
 * update is guarded by a flag so it runs once per round, until a close request clears it.
 */
using System.Collections;
using Assets.Scripts.UI.RoundEnd;
using Assets.Scripts.UI.RoundEnd.New;
using UnityEngine;
using Assets.Scripts.UI.ScoreScreen;
using UnityEngine.Events;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Managers;
using Cobra.Scripts.UI.Leaderboards;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Utils;

namespace Assets.Scripts.UI.ScoreScreen
{
    public class ScoreScreenController : BaseScreenController
    {
        private const string LEADERBOARDS_STATE_NAME = "leaderboards";

        private const string REWARDS_STATE_NAME = "rewards";

        /// <summary>
        /// Seconds over which the cash and gems numbers in the top bar run to their new totals.
        /// </summary>
        private const float CURRENCY_TWEEN_TIME = 2f;

        /// <summary>
        /// Seconds given to the top bar rank bar animation.
        /// </summary>
        private const float RANK_UPDATE_ANIMATION_TIME = 1f;

        private readonly ScoreScreenView _view;

        private ScoreScreenRewardsModel _rewardsModel;

        private ScoreScreenLeaderboardsModel _leaderboardsModel;

        /// <summary>
        /// True once UpdateTopBarData and UpdateStarPoints have run for this round; both timer
        /// callbacks check it, and only OnRoundEndCloseRequested clears it.
        /// </summary>
        private bool _statisticsUpdated;

        /// <summary>
        /// Set when the player swipes from rewards back to leaderboards and cleared when a new
        /// leaderboards model arrives; while set, reaching LeaderboardsHold restarts the timer that
        /// returns to rewards.
        /// </summary>
        private bool _swipeBackToLeaderboardsWasDone;

        /// <summary>
        /// Handle of the delayed rewards display started in OnRewardsScreen; null when none is
        /// pending.
        /// </summary>
        private Coroutine _waitForRewardsDefaultCoroutine;

        /// <summary>
        /// Handle of the timer started by StartWaitForRewardsTransitionTime; null when none is
        /// pending.
        /// </summary>
        private Coroutine _waitForRewardsCoroutine;

        public ScoreScreenController(ScoreScreenView view)
            : base(view)
        {
            _view = view;
        }

        /// <summary>
        /// The round end events are static, so anything subscribed here stays subscribed until
        /// OnViewDestroyed removes it.
        /// </summary>
        protected override void OnViewAwoke()
        {
            base.OnViewAwoke();
            SubscribeToRoundEndEvents();
            SubscribeToViewEvents();
        }

        protected override void OnViewDestroyed()
        {
            base.OnViewDestroyed();
            UnsubscribeFromRoundEndEvents();
            UnsubscribeFromViewEvents();
        }

        private void SubscribeToViewEvents()
        {
            _view.SwipeBack += OnSwipeBack;
            _view.SwipeForward += OnSwipeForward;
            _view.StateChanged += OnViewStateChanged;
            _view.PointerClick += OnViewPointerClick;
        }

        private void UnsubscribeFromViewEvents()
        {
            _view.SwipeBack -= OnSwipeBack;
            _view.SwipeForward -= OnSwipeForward;
            _view.StateChanged -= OnViewStateChanged;
            _view.PointerClick -= OnViewPointerClick;
        }

        private void SubscribeToRoundEndEvents()
        {
            RoundEndEventsListener.CloseRoundEnd += OnRoundEndCloseRequested;
            RoundEndEventsListener.LeaderboardsModelReceived += OnDisplayLeaderboardsModelReceived;
            RoundEndEventsListener.RewardsModelReceived += OnRewardsScreen;
            RoundEndEventsListener.ArenaUnlocksModelReceived += OnUnlocksReceived;
        }

        private void UnsubscribeFromRoundEndEvents()
        {
            RoundEndEventsListener.CloseRoundEnd -= OnRoundEndCloseRequested;
            RoundEndEventsListener.LeaderboardsModelReceived -= OnDisplayLeaderboardsModelReceived;
            RoundEndEventsListener.RewardsModelReceived -= OnRewardsScreen;
            RoundEndEventsListener.ArenaUnlocksModelReceived -= OnUnlocksReceived;
        }

        private void OnRoundEndCloseRequested()
        {
            // Clearing the flag lets the next round's rewards update the top bar and crown chest
            // again.
            _statisticsUpdated = false;
            _view.ResetState();
            _view.Close();
        }

        private void OnDisplayLeaderboardsModelReceived(ScoreScreenLeaderboardsModel leaderboards)
        {
            _swipeBackToLeaderboardsWasDone = false;

            _leaderboardsModel = leaderboards;
            _view.ResetState();
            _view.ApplyLeaderboardsModel(_leaderboardsModel);
            _view.BeginFromLeaderboardsPage();
        }

        private void OnRewardsScreen(ScoreScreenRewardsModel rewardsModel, float rewardsScreenDelay, float duration)
        {
            // Any earlier pending display is stopped first, so only one delayed call can show the
            // page and set the statistics.
            _rewardsModel = rewardsModel;
            _view.ApplyRewardsModel(_rewardsModel);

            TryStopWaitForRewardsTimer();
            _waitForRewardsDefaultCoroutine = _view.StartCoroutine(WaitFor(rewardsScreenDelay, () =>
            {
                _view.DisplayRewardsPage(true);
                if (!_statisticsUpdated)
                {
                    UpdateTopBarData();
                    UpdateStarPoints();
                    _statisticsUpdated = true;
                }
                _waitForRewardsDefaultCoroutine = null;
            }));
        }

        /// <summary>
        /// Waits delay seconds of Unity's scaled time before running the callback, so both page
        /// timers share this helper.
        /// </summary>
        private IEnumerator WaitFor(float delay, System.Action callback)
        {
            yield return new WaitForSeconds(delay);
            callback.SafeInvoke();
        }

        private void UpdateStarPoints()
        {
            // Adds the round's stars to the current crown chest points and caps the sum at the
            // server maximum; with 8 points, 3 gained and a maximum of 10, the stored value is 10.
            int updatedCrownChestPoints = PlayerMetaStateClientManager.CrownChestPoints + _rewardsModel.GainedStars;
            int crownChestMaxPoints = MetaServerWrapper.LoginResponse.ClientVariables.CrownChestMaxPoints;
            int restrictedStars = Mathf.Min(updatedCrownChestPoints, crownChestMaxPoints);
            PlayerMetaStateClientManager.UpdateCrownChestData(restrictedStars, MetaServerWrapper.LoginResponse.CrownChest.NextChest);
        }

        private void UpdateTopBarData()
        {
            // Current meta state values are read below before any update, so the animation runs
            // from the old rank values to the new ones.
            int playerRank = _rewardsModel.NewRank;
            int playerArena = _rewardsModel.Arena;
            int playerArenaMax = _rewardsModel.NewArenaMax;

            // The cash text runs from LastCashAmount to the new total over CURRENCY_TWEEN_TIME;
            // the gems text below does the same.
            MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi.CurrencyAmountText.RunNumber(
    _rewardsModel.Cash,
    CURRENCY_TWEEN_TIME,
    MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi.LastCashAmount);

            MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi.PremiumCurrencyAmountText.RunNumber(
               _rewardsModel.Gems,
               CURRENCY_TWEEN_TIME,
               MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi.LastPremiumCurrency);

            // PrevMaxRankPoints moves up only when the new arena maximum exceeds the stored one;
            // with MaxRankPoints 400 and NewArenaMax 800 it becomes 400, while prevArenaMax keeps
            // its earlier value for CurrentPrevArenaMax.
            int prevArenaMax = PlayerMetaStateClientManager.PrevMaxRankPoints;
            if (PlayerMetaStateClientManager.MaxRankPoints < _rewardsModel.NewArenaMax)
            {
                PlayerMetaStateClientManager.PrevMaxRankPoints = PlayerMetaStateClientManager.MaxRankPoints;
            }
            int newPrevArenaMax = PlayerMetaStateClientManager.PrevMaxRankPoints;

            int currentRank = PlayerMetaStateClientManager.PlayerRank;
            int currentArenaMax = PlayerMetaStateClientManager.MaxRankPoints;

            var animationRequest = new RankBarAnimationRequest
            {
                AnimationDuration = RANK_UPDATE_ANIMATION_TIME,
                CurrentPrevArenaMax = prevArenaMax,
                NewPrevArenaMax = newPrevArenaMax,
                CurrentRank = currentRank,
                NewRank = playerRank,
                CurrentArenaMax = currentArenaMax,
                NewArenaMax = playerArenaMax
            };

            // Player data is normally written in the animation's completion callback; if
            // SetRankAnimated throws, it is written at once so the meta state is still updated.
            try
            {
                MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi.SetRankAnimated(animationRequest, () =>
                {
                    UpdatePlayerData(_rewardsModel.Cash, _rewardsModel.Gems, playerRank, playerArena, PlayerMetaStateClientManager.PrevMaxRankPoints, _rewardsModel.NewArenaMax);
                });
            }
            catch
            {
                UpdatePlayerData(_rewardsModel.Cash, _rewardsModel.Gems, playerRank, playerArena, PlayerMetaStateClientManager.PrevMaxRankPoints, _rewardsModel.NewRank);
            }
        }

        /// <summary>
        /// Updates the rank state first, then sends a PlayerData with the round's cash, gems, arena
        /// and rank to the client instance.
        /// </summary>
        private void UpdatePlayerData(int cash, int gems, int rankPoints, int arena, int prevRankPoints, int currentArenaRankMax)
        {
            var playerData = new PlayerData
            {
                Arena = arena,
                Cash = cash,
                Gems = gems,
                Rank = rankPoints
            };
            PlayerMetaStateClientManager.UpdatePlayerRank(prevRankPoints, rankPoints, currentArenaRankMax, arena);
            PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(playerData);
        }

        private void OnUnlocksReceived(ArenaUnlockData unlocks)
        {
            // No popup when there is no unlock data or NewArena is 0.
            if (unlocks == null || unlocks.NewArena == 0)
            {
                return;
            }
            LeveledUpPopup.instance.ShowInGame(unlocks);
        }

        private void OnViewStateChanged(ScoreScreenState oldState, ScoreScreenState newState)
        {
            // Only after a swipe back does entering LeaderboardsHold start the timer that moves on
            // to rewards again.
            if (newState == ScoreScreenState.LeaderboardsHold && _swipeBackToLeaderboardsWasDone)
            {
                StartWaitForRewardsTransitionTime();
            }
        }

        private void OnViewPointerClick()
        {
            // Clicks matter only on the leaderboards page: the default timer is dropped, the
            // transition timer starts, and the view moves to the hold state.
            if (_view.State != ScoreScreenState.Leaderboards)
            {
                return;
            }

            TryStopWaitForRewardsTimer();
            StartWaitForRewardsTransitionTime();
            _view.ScrenAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.FromLeaderboardsToHold);
        }

        private void OnSwipeBack()
        {
            // Swipe back works only from the rewards states; an open statistics popup is closed
            // before leaving the page.
            switch (_view.State)
            {
                case ScoreScreenState.Rewards:
                case ScoreScreenState.RewardsHold:

                    if (_view.IsRewardsStatisticsPopupVisible)
                    {
                        _view.CloseRewardsStatisticsPopup();
                    }
                    NavigateFromRewardsHoldToLeaderboards();
                    break;
                case ScoreScreenState.None:
                default:
                    return;
            }
        }

        private void OnSwipeForward()
        {
            // Swipe forward works only from the leaderboards states; other states ignore it.
            switch (_view.State)
            {
                case ScoreScreenState.Leaderboards:
                case ScoreScreenState.LeaderboardsHold:
                    NavigateFromLeaderboardsHoldToRewards();
                    break;
                case ScoreScreenState.None:
                default:
                    return;
            }
        }

        private void NavigateFromRewardsHoldToLeaderboards()
        {
            // The pending transition is stopped so it cannot send the view back to rewards right
            // after this swipe.
            TryStopWaitForRewardsTransitionTime();

            _swipeBackToLeaderboardsWasDone = true;
            _view.ResetLeaderboardsState();
            _view.ApplyLeaderboardsModel(_leaderboardsModel);
            // RewardsDelayPassed is set false before the trigger fires, so the animator does not
            // move straight back to rewards.
            _view.ScrenAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.RewardsDelayPassed, false);
            _view.ScrenAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.FromRewardsHoldToLeaderboards);
        }

        private void NavigateFromLeaderboardsToHold()
        {
            TryStopWaitForRewardsTimer();
            _view.StopLeaderboardsStatistics();
            _view.ScrenAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.FromLeaderboardsToHold);
        }

        private void NavigateFromLeaderboardsHoldToRewards()
        {
            // The user chose the rewards page by hand, so the automatic transition is cancelled
            // and the rewards view rebuilt from the stored model.
            TryStopWaitForRewardsTransitionTime();
            _view.ResetRewardsState();
            _view.ApplyRewardsModel(_rewardsModel);
            _view.ScrenAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.FromLeaderboardsHoldToRewards);
        }

        private void TryStopWaitForRewardsTransitionTime()
        {
            // With no handle there is nothing to stop; the handle is nulled after stopping so a
            // later call does nothing.
            if (_waitForRewardsCoroutine == null)
            {
                return;
            }

            _view.StopCoroutine(_waitForRewardsCoroutine);
            _waitForRewardsCoroutine = null;
        }

        private void StartWaitForRewardsTransitionTime()
        {
            // Restarting rather than stacking keeps at most one transition timer; its length comes
            // from the view's WaitForRewardsTransitionTime.
            TryStopWaitForRewardsTransitionTime();

            _waitForRewardsCoroutine = _view.StartCoroutine(WaitFor(_view.WaitForRewardsTransitionTime, () =>
            {
                _view.ResetRewardsState();
                _view.ApplyRewardsModel(_rewardsModel);
                _view.DisplayRewardsPage(false);
                // Same once-per-round guard as the default timer, so whichever timer fires first
                // updates the statistics.
                if (!_statisticsUpdated)
                {
                    UpdateTopBarData();
                    UpdateStarPoints();
                    _statisticsUpdated = true;
                }
                _waitForRewardsCoroutine = null;
            }));
        }

        private void TryStopWaitForRewardsTimer()
        {
            // Stops the default rewards timer started in OnRewardsScreen, if one is pending.
            if (_waitForRewardsDefaultCoroutine == null)
            {
                return;
            }

            _view.StopCoroutine(_waitForRewardsDefaultCoroutine);
            _waitForRewardsDefaultCoroutine = null;
        }

    }
}
