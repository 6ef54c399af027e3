using UnityEngine.SocialPlatforms;

namespace MideRel.SocialGameServices
{
	// The platform's game services (Google Play Games, Game Center): sign-in, leaderboards and achievements.
	public interface ISocialGamePlatform
	{
		ISocialPlatform Active { get; }

		void TryToAuthenticate(System.Action<bool> callback);

		void ShowLeaderboardUI();

		void ShowAchievementsUI();

		void ReportProgress(string achievementId, float progress, System.Action<bool> callback);

		void ReportScore(float score, string boardId, System.Action<bool> callback);
	}
}
