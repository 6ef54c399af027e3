using System;
using Assets.Scripts.Data;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.UI.RoundEnd.New;
using Assets.Scripts.UI.ScoreScreen;
using Assets.Scripts.Utils;
using StateMachine.Base;

namespace Assets.Scripts.UI.RoundEnd
{
    // Turns the client's round end messages into the score screen's models: the round's leaderboards when the round
    // is over, the player's rewards when the meta server's results arrive, the arena unlocks, and the close when the
    // next round begins.
    public static class RoundEndEventsListener
    {
        // How long the leaderboards page shows before the rewards page
        private const float REWARDS_SCREEN_DELAY = 3f;

        public static event Action CloseRoundEnd;
        public static event Action<ScoreScreenLeaderboardsModel> LeaderboardsModelReceived;
        public static event Action<ScoreScreenRewardsModel, float, float> RewardsModelReceived;
        public static event Action<ArenaUnlockData> ArenaUnlocksModelReceived;

        private static RoundOverData _roundOverData;
        private static bool _isRoundEndShown;

        static RoundEndEventsListener()
        {
            PlayerControllerClient.LocalPlayerControllerAssigned += ListenToRoundEvents;
            PlayerControllerClient.ReceivedRoundOverResults += OnReceivedRoundOverResults;
            PlayerControllerClient.ReceivedRoundOverUnlocks += OnReceivedRoundOverUnlocks;
            ListenToRoundEvents();
        }

        // The round states and the state machine drop their listeners with the game scene: listen again in every game
        private static void ListenToRoundEvents()
        {
            BaseRoundOverState.RoundOverClient -= OnRoundOverClient;
            BaseRoundOverState.RoundOverClient += OnRoundOverClient;
            CobraStateMachine.GameStateChanged -= OnGameStateChanged;
            CobraStateMachine.GameStateChanged += OnGameStateChanged;
        }

        private static void OnRoundOverClient(RoundOverData roundOverData)
        {
            _roundOverData = roundOverData;
            _isRoundEndShown = true;
            LeaderboardsModelReceived.SafeInvoke(ScoreScreenLeaderboardsModel.FromRoudOverData(roundOverData));
        }

        private static void OnReceivedRoundOverResults(RoundOverPlayerResult roundOverPlayerResult, int mutationPoints)
        {
            bool localPlayerWasMonster = PlayerControllerClient.Me != null && PlayerControllerClient.Me.LastUnitType.IsMonsterUnitType();
            int currentPrevArenaMax = PlayerMetaStateClientManager.PrevMaxRankPoints;
            int newPrevArenaMax = roundOverPlayerResult.MaxRankPoints > PlayerMetaStateClientManager.MaxRankPoints
                ? PlayerMetaStateClientManager.MaxRankPoints
                : currentPrevArenaMax;

            var rewardsModel = ScoreScreenRewardsModel.FromRoundOverPlayerResult(roundOverPlayerResult, mutationPoints,
                currentPrevArenaMax, newPrevArenaMax, CreateRoundStats(roundOverPlayerResult, localPlayerWasMonster), localPlayerWasMonster);

            RewardsModelReceived.SafeInvoke(rewardsModel, REWARDS_SCREEN_DELAY,
                _roundOverData.TimeToNextRound - _roundOverData.DelayScoreScreen);
        }

        private static void OnReceivedRoundOverUnlocks(ArenaUnlockData arenaUnlockData)
        {
            ArenaUnlocksModelReceived.SafeInvoke(arenaUnlockData);
        }

        private static void OnGameStateChanged(GameStateType gameStateType)
        {
            if (!_isRoundEndShown || gameStateType == GameStateType.RoundOver)
            {
                return;
            }

            _isRoundEndShown = false;
            CloseRoundEnd.SafeInvoke();
        }

        private static RoundStatsData CreateRoundStats(RoundOverPlayerResult roundOverPlayerResult, bool localPlayerWasMonster)
        {
            return new RoundStatsData
            {
                LocalPlayerPosition = _roundOverData.LocalPlayerRankPosition,
                MyClass = roundOverPlayerResult.Arena,
                AverageArmyClass = _roundOverData.AverageArmyClass,
                AverageMonsterClass = _roundOverData.AverageMonsterClass,
                AverageTeamClass = localPlayerWasMonster ? _roundOverData.AverageMonsterClass : _roundOverData.AverageArmyClass,
                RelativePlayTime = _roundOverData.RelativeTime,
                MaximumPlayTimeSecs = _roundOverData.ActualRoundTime,
                IsLocalPlayerWin = _roundOverData.DidMyTeamWin
            };
        }
    }
}
