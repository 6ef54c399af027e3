// Plain stand-in for Google Play Games' PlayGamesPlatform (the Play Games service is not reachable here): Activate
// makes it Social.Active; nobody is signed in, so Authenticate answers false and score/achievement reports answer
// false; the leaderboard and achievement screens do not open.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform _instance;
        private readonly PlayGamesLocalUser _localUser = new PlayGamesLocalUser();

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => _instance ??= new PlayGamesPlatform();

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser => _localUser;

        public void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);

        public void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);

        public void ShowAchievementsUI() => NotSignedIn("ShowAchievementsUI");

        public void ShowLeaderboardUI() => NotSignedIn("ShowLeaderboardUI");

        private static void NotSignedIn(string call)
        {
            if (DebugLogEnabled) Debug.Log(" *** [Play Games Plugin] " + call + " can only be called after authentication.");
        }

        private sealed class PlayGamesLocalUser : ILocalUser
        {
            public string userName => string.Empty;
            public string id => string.Empty;
            public bool authenticated => false;

            public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
        }
    }
}
