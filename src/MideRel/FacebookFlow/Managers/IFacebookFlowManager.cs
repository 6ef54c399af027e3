using MideRel.Facebook.DataTypes.SdkCallResults;
using MideRel.FacebookFlow.Data;
using RSG;
using UnityEngine;

namespace MideRel.FacebookFlow.Managers
{
	// The game's Facebook flow: initialize, log in (then fetch the person's data), log out, invite, pictures.
	public interface IFacebookFlowManager
	{
		bool IsInitialized { get; }

		bool IsLoggedIn { get; }

		string CurrentAccessToken { get; }

		FacebookFullUserData UserData { get; }

		IPromise Initialize();

		IPromise Login();

		IPromise Logout();

		IPromise<FacebookSdkAppRequestResult> InviteFriends();

		IPromise<Sprite> LoadProfilePictureByFacebookId(string facebookId);
	}
}
