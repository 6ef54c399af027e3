// Plain stand-in for Google Play Games' PlayGamesPlatform (the Play Games service is not reachable here): Activate
// makes it Social.Active; nobody is signed in, so Authenticate answers false and score/achievement reports answer
// false; the leaderboard and achievement screens do not open. Only a test's or run's own call TestSetSignedInUser
// (a user signed in to Play Games on this device) lets Authenticate sign that user in; null signs nobody in.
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

        public static void TestSetSignedInUser(string id, string userName)
        {
            Instance._localUser.Device = id == null ? null : new[] { id, userName };
            Instance._localUser.SignedIn = false;
        }

        public static PlayGamesPlatform Instance => _instance ??= new PlayGamesPlatform();

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser => _localUser;

        public void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(_localUser.SignedIn);

        public void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(_localUser.SignedIn);

        public void ShowAchievementsUI() => NotSignedIn("ShowAchievementsUI");

        public void ShowLeaderboardUI() => NotSignedIn("ShowLeaderboardUI");

        private void NotSignedIn(string call)
        {
            if (DebugLogEnabled && !_localUser.SignedIn) Debug.Log(" *** [Play Games Plugin] " + call + " can only be called after authentication.");
        }

        private sealed class PlayGamesLocalUser : ILocalUser
        {
            // The user signed in to Play Games on the device (id, name), if any, and whether the game signed it in.
            public string[] Device;
            public bool SignedIn;

            public string userName => SignedIn ? Device[1] : string.Empty;
            public string id => SignedIn ? Device[0] : string.Empty;
            public bool authenticated => SignedIn;

            public void Authenticate(Action<bool> callback)
            {
                SignedIn = Device != null;
                callback?.Invoke(SignedIn);
            }
        }
    }
}
