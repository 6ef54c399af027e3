/*
 * Drives the round-end score screen, which has a leaderboards page and a rewards page with their
 * own sub-views. An Animator runs the page flow. Its OnEnterStateMachineBehaviour callbacks report
 * entered state names, which are mapped onto ScoreScreenState and announced through StateChanged.
 * The ScoreScreenController built in InitializeController calls the public methods here, and these
 * set animator parameters or forward to the two sub-views. Swipes and clicks from the swipe
 * detector are re-raised as SwipeBack, SwipeForward and PointerClick for that controller.
 */
using System;
using Assets.Scripts.AnimatorScripts;
using Assets.Scripts.UI.RoundEnd.New;
using Assets.Scripts.Utils;
using Cobra.Scripts.UI.Leaderboards;
using MideRel.Extensions;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.ScoreScreen
{
    public class ScoreScreenView : BaseScreenView
    {
        #region Consts

        private const float DEFAULT_FADE_STATISTICS_IN_TIME = 1.0f;
        private const float DEFAULT_FADE_STATISTICS_OUT_TIME = 0.5f;

        #endregion

        #region Events

        public event Action SwipeBack;
        public event Action SwipeForward;

        public event Action<ScoreScreenState, ScoreScreenState> StateChanged;
        public event Action PointerClick;

        #endregion

        #region Serilized Fields

        [SerializeField, Tooltip("Reference to screen's canvas")]
        private GameObject _rootCanvasGameObject;

        [SerializeField, Tooltip("Reference to Leaderboards Page View")]
        private ScoreScreenLeaderboardsView _leaderboardsView;

        [SerializeField, Tooltip("Reference to Rewards Page View")]
        private ScoreScreenRewardsView _rewardsView;

        [Tooltip("Screen's animator")]
        [SerializeField]
        private Animator _screenAnimator;

        [Range(0.1f, 2f)]
        [SerializeField, Tooltip("Time required by statistics elements to fade in")]
        private float _fadeStatisticsInTime = DEFAULT_FADE_STATISTICS_IN_TIME;

        [SerializeField, Tooltip("Time required by statistics elements to fade out"), Range(0.1f, 2f)]
        private float _fadeStatisticsOutTime = DEFAULT_FADE_STATISTICS_OUT_TIME;

        /// <summary>
        /// Passed to the rewards view for each item it reveals; it has no initializer, so it starts
        /// at 0 until set in the inspector.
        /// </summary>
        [Range(0.1f, 3f)]
        [SerializeField, Tooltip("Delay between received chests animations")]
        private float _showSingleRewardItemDelay;

        /// <summary>
        /// Only stored here and exposed through WaitForRewardsTransitionTime for other code to use.
        /// </summary>
        [Range(1.0f, 5f)]
        [Tooltip("Delay after leaderboards screen goes to rewards page (Used if user skips animations)")]
        [SerializeField]
        private float _waitForRewardsTransitionTime = 3f;

        [Tooltip("Reference to swipe detector component")]
        [SerializeField]
        private UiSwipeDetector _swipeDetector;

        #endregion

        #region State Names

        /// <summary>
        /// Compared against the lowercased animator state names in OnScreenStateEnter, so they must
        /// stay lowercase.
        /// </summary>
        private const string NONE_STATE_NAME = "none";
        private const string LEADERBOARDS_STATE_NAME = "leaderboards";
        private const string LEADERBOARDS_HOLD_STATE_NAME = "leaderboards_hold";
        private const string REWARDS_STATE_NAME = "rewards";
        private const string REWARDS_HOLD_STATE_NAME = "rewards_hold";

        #endregion

        #region Constants

        /// <summary>
        /// Minimum horizontal force a swipe needs, where force is drag length divided by screen
        /// width: an 80 px drag on a 1080 px wide screen (about 0.074) is ignored.
        /// </summary>
        private const float SWIPE_TRASHOLD = 0.1f;

        #endregion

        private ScoreScreenState _state;

        public ScoreScreenState State
        {
            get { return _state; }
            // StateChanged fires on every assignment, even when the new value equals the old one,
            // and receives the previous and new state.
            private set
            {
                var prevState = _state;
                _state = value;

                StateChanged.SafeInvoke(prevState, _state);
            }
        }

        public Animator ScrenAnimator
        {
            get { return _screenAnimator; }
        }

        public float WaitForRewardsTransitionTime
        {
            get { return _waitForRewardsTransitionTime; }
        }

        public bool IsRewardsStatisticsPopupVisible
        {
            get { return _rewardsView.IsStatsPopupVisible; }
        }

        /// <summary>
        /// The sub-views are initialised before any animator callback or input can reach them.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _leaderboardsView.Initialize();
            _rewardsView.Initialize();
            SubscribeToAnimatorEvents();

            _swipeDetector.Swipe += OnSwipe;
            _swipeDetector.PointerClick += OnPointerClick;
        }

        protected override void ViewDestroyed()
        {
            base.ViewDestroyed();
            UnsubscribeFromAnimatorEvents();

            _swipeDetector.Swipe -= OnSwipe;
            _swipeDetector.PointerClick -= OnPointerClick;
        }

        #region Animator

        /// <summary>
        /// Subscribes nothing when the animator is missing or not yet initialised, so in that case
        /// State never changes from animator states.
        /// </summary>
        private void SubscribeToAnimatorEvents()
        {
            if (_screenAnimator == null || _screenAnimator.isInitialized == false)
                return;
            var behaviourBehaviours = _screenAnimator.GetBehaviours<OnEnterStateMachineBehaviour>();
            if (behaviourBehaviours.IsNullOrEmpty())
                return;
            foreach (var animatorBehaviour in behaviourBehaviours)
                animatorBehaviour.OnStateEnterAction += OnScreenStateEnter;
        }

        /// <summary>
        /// Uses the same guards as SubscribeToAnimatorEvents, so it detaches exactly the behaviours
        /// that method would attach to.
        /// </summary>
        private void UnsubscribeFromAnimatorEvents()
        {
            if (_screenAnimator == null || _screenAnimator.isInitialized == false)
                return;
            var behaviourBehaviours = _screenAnimator.GetBehaviours<OnEnterStateMachineBehaviour>();
            if (behaviourBehaviours.IsNullOrEmpty())
                return;
            foreach (var animatorBehaviour in behaviourBehaviours)
                animatorBehaviour.OnStateEnterAction -= OnScreenStateEnter;
        }

        private void OnScreenStateEnter(string stateName)
        {
            // Lowercasing lets a state named "Leaderboards_Hold" match. Any unrecognised name
            // falls back to None.
            switch (stateName.ToLower())
            {
                case NONE_STATE_NAME:
                    State = ScoreScreenState.None;
                    break;
                case LEADERBOARDS_STATE_NAME:
                    State = ScoreScreenState.Leaderboards;
                    break;
                case LEADERBOARDS_HOLD_STATE_NAME:
                    // Statistics are shown before State changes, so StateChanged listeners already
                    // see them faded in.
                    OnLoaderboardsHoldEnter();
                    State = ScoreScreenState.LeaderboardsHold;
                    break;
                case REWARDS_STATE_NAME:
                    State = ScoreScreenState.Rewards;
                    break;
                case REWARDS_HOLD_STATE_NAME:
                    State = ScoreScreenState.RewardsHold;
                    break;
                default:
                    State = ScoreScreenState.None;
                    break;
            }
        }

        private void OnLoaderboardsHoldEnter()
        {
            _leaderboardsView.ShowStatisticsFadedIn();
        }

        #endregion

        #region Views Operations

        /// <summary>
        /// Hides the canvas and both pages, then fires the reset trigger so the animator leaves the
        /// score-screen states.
        /// </summary>
        public void Close()
        {
            _rootCanvasGameObject.SetActive(false);
            _leaderboardsView.Close();
            _rewardsView.Close();
            _screenAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ResetScoreScreenState);
        }

        /// <summary>
        /// Clears the two rewards flags that ApplyRewardsModel and DisplayRewardsPage set, so a new
        /// round starts with neither one raised.
        /// </summary>
        public void ResetState()
        {
            _screenAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.RewardsModelApplied, false);
            _screenAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.RewardsDelayPassed, false);

            _leaderboardsView.ResetState();
            _rewardsView.ResetState();
        }

        public void ResetLeaderboardsState()
        {
            _leaderboardsView.ResetState();
        }

        public void ResetRewardsState()
        {
            _rewardsView.ResetState();
        }

        public void ApplyLeaderboardsModel(ScoreScreenLeaderboardsModel leaderboardsModel)
        {
            _leaderboardsView.ApplyLeaderboards(leaderboardsModel);
        }

        public void FadeStatisticsIn()
        {
            _leaderboardsView.FadeInStatistics(_fadeStatisticsInTime);
        }

        public void RunLeaderboardsStatisticTexts()
        {
            _leaderboardsView.RunStatistics();
        }

        public void DisplayRewardItems()
        {
            _rewardsView.DisplayRewardedItems(_showSingleRewardItemDelay);
        }

        /// <summary>
        /// The canvas is activated before the trigger so the leaderboards page is visible when the
        /// animator starts on it.
        /// </summary>
        public void BeginFromLeaderboardsPage()
        {
            _rootCanvasGameObject.SetActive(true);
            _screenAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ShowLeaderboards);
        }

        /// <summary>
        /// The gained stars go to the leaderboards view, not the rewards view. RewardsModelApplied
        /// is raised only after both views have their data.
        /// </summary>
        public void ApplyRewardsModel(ScoreScreenRewardsModel rewardsModel)
        {
            _rewardsView.ApplyRewards(rewardsModel);
            _leaderboardsView.ApplyStars(rewardsModel.GainedStars);
            _screenAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.RewardsModelApplied, true);
        }

        /// <summary>
        /// Passing false skips the fade-out and only raises RewardsDelayPassed.
        /// </summary>
        public void DisplayRewardsPage(bool fadeOutStatistics)
        {
            if (fadeOutStatistics)
                _leaderboardsView.FadeOutStatistics(_fadeStatisticsOutTime);
            _screenAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.RewardsDelayPassed, true);
        }

        protected override BaseScreenController InitializeController()
        {
            return new ScoreScreenController(this);
        }

        /// <summary>
        /// Swipes with no horizontal direction, or with too little horizontal force, are dropped.
        /// LeftToRight means back and RightToLeft means forward.
        /// </summary>
        private void OnSwipe(SwipeEventArgs e)
        {
            if (e.HorizontalDirection == HorizontalSwipeDirection.None)
            {
                return;
            }

            if (e.HorizontalForce < SWIPE_TRASHOLD)
            {
                return;
            }

            switch (e.HorizontalDirection)
            {
                case HorizontalSwipeDirection.LeftToRight:
                    OnSwipeBack();
                    break;
                case HorizontalSwipeDirection.RightToLeft:
                    OnSwipeForward();
                    break;
            }
        }

        private void OnSwipeBack()
        {
            SwipeBack.SafeInvoke();
        }

        private void OnSwipeForward()
        {
            SwipeForward.SafeInvoke();
        }

        private void OnPointerClick()
        {
            PointerClick.SafeInvoke();
        }

        /// <summary>
        /// Cuts the fade-in short and then sets the statistics directly, so they end at their final
        /// values.
        /// </summary>
        public void StopLeaderboardsStatistics()
        {
            _leaderboardsView.StopStatisticsFadeIn();
            _leaderboardsView.SetStatistics();
        }

        public void StopLeaderboardsStatisticsFadeOut()
        {
            _leaderboardsView.StopStatisticsFadeOut();
        }

        public void CloseRewardsStatisticsPopup()
        {
            _rewardsView.SetStatisticsPopupVisibility(false);
        }

        #endregion
    }
}
