/*
 * Wraps one platform's social services for sign-in, leaderboard and achievement UI, and reporting.
 * The constructor loads settings from configuration and uses the given platform, or picks one by
 * deployment target (Android, iOS, otherwise editor), then runs its setup. The UI calls
 * authenticate every time before showing. Reports first map a game key to a platform id, then
 * authenticate only if no attempt has yet been made; otherwise they proceed only when the user is
 * already signed in.
 */
using MideRel.Configuration.Interfaces;
using MideRel.Logs;
using UnityEngine.SocialPlatforms;

namespace MideRel.SocialGameServices
{
	public class SocialGameServicesManager : ISocialGamePlatform
	{
		private readonly SocialGameServiceAbstract _socialGamePlatfom;
		/// <summary>
		/// Set by every TryToAuthenticate call, including those from the UI methods, so a UI
		/// attempt also uses up the single attempt reports get.
		/// </summary>
		private bool _triedToSingleAuthenticate;

		public SocialGameServicesSettings Settings { get; set; }
		public ISocialPlatform Active { get { return _socialGamePlatfom.Active; } }

		public SocialGameServicesManager(IConfigurationManager configurationManager, SocialGameServiceAbstract socialGamePlatform = null)
		{
			Settings = configurationManager.GetConfiguration<SocialGameServicesSettings>();

			if (socialGamePlatform == null) {
				switch (Utils.TargetPlatformHelper.CurrentDeploymentPlatform)
				{
				case Utils.TargetPlatformType.Android:
					_socialGamePlatfom = new SocialGameServiceAndroid ();
					break;
				case Utils.TargetPlatformType.iOS:
					_socialGamePlatfom = new SocialGameServiceiOS ();
					break;
				default:
					_socialGamePlatfom = new SocialGameServiceEditor ();
					break;
				}
			} else {
				_socialGamePlatfom = socialGamePlatform;
			}
			_socialGamePlatfom.SetupPlatform ();
		}

		public void TryToAuthenticate(System.Action<bool> callback) {
			// When already signed in, the callback gets true at once without calling the platform.
			if (!_socialGamePlatfom.Active.localUser.authenticated) {
				_socialGamePlatfom.Active.localUser.Authenticate (success => {
					JellyLog.Log ("Social Authentication " + (!success?"failed":"succeeded"), LogLevelType.Trace);
					callback.SafeInvoke(success);
				});
			} else {
				callback.SafeInvoke (true);
			}

			// Set as soon as the attempt starts, before the asynchronous result arrives.
			_triedToSingleAuthenticate = true;
		}

		private void SingleTryToAuthenticate(System.Action<bool> callback) {
			// After one attempt with the user still signed out, neither branch runs and the
			// callback is never invoked.
			if (!_socialGamePlatfom.Active.localUser.authenticated && !_triedToSingleAuthenticate) {
				TryToAuthenticate(callback);
			} else if (_socialGamePlatfom.Active.localUser.authenticated){
				callback.SafeInvoke (true);
			}
		}

		public void ShowLeaderboardUI() {
			TryToAuthenticate (success => {
				if(success){
					_socialGamePlatfom.Active.ShowLeaderboardUI ();
				}
			});
		}

		public void ShowAchievementsUI() {
			TryToAuthenticate (success => {
				if(success){
					_socialGamePlatfom.Active.ShowAchievementsUI ();
				}
			});
		}

		public void ReportProgress(string achievementId, float progress, System.Action<bool> callback) {
			string achievement = Settings.GetPlatformKey (achievementId);
			// A key with no id for this platform returns without invoking the callback.
			// GetPlatformKey has already logged the reason.
			if (string.IsNullOrEmpty (achievement)) {
				return;
			}

			SingleTryToAuthenticate (delegate (bool success) {
				if (success) {
					_socialGamePlatfom.Active.ReportProgress (achievement, progress, achievementSuccess =>{
						JellyLog.Log ("Social.ReportProgress for " + achievementId + "/" + achievement + " of " + progress + (!achievementSuccess?" failed":" succeeded"), LogLevelType.Trace);
						callback.SafeInvoke(achievementSuccess);
					});
				}
			});
		}

		public void ReportScore(float score, string boardId, System.Action<bool> callback) {
			string board = Settings.GetPlatformKey (boardId);
			if (string.IsNullOrEmpty (board)) {
				return;
			}

			SingleTryToAuthenticate(delegate(bool success) {
				if(success){
					// The cast to long drops the fraction, so a score of 12.9 is reported as 12.
					_socialGamePlatfom.Active.ReportScore ((long)score, board, scoreSuccess => {
						JellyLog.Log ("Social.ReportScore for " + boardId + "/" + board + " of " + score + " " + (!scoreSuccess?"failed":"succeeded"), LogLevelType.Trace);
						callback.SafeInvoke(scoreSuccess);
					});
				}
			});
		}
	}
}
