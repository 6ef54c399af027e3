/*
 * Singleton settings panel. The static Show waits for the required scenes, fills in the player
 * name, then syncs the audio toggles and the social and Facebook buttons before activating the
 * panel. Button handlers change the player name, connect or disconnect the platform social service
 * and reload the preloader scene, log in or out of Facebook, compose a support email with
 * diagnostic details, and open the legal pages. InternalInit hides the panel so it appears only
 * through Show.
 */
using System;
using Analytics.Events.Objects;
using Assets.Scripts.Facebook;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using Types;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class SettingsPanelUI : MonoSingleton<SettingsPanelUI>
{
	/// <summary>
	/// Button labels show the action a click performs, so DISCONNECT appears while connected.
	/// </summary>
	private const string CONNECT = "CONNECT";
	private const string DISCONNECT = "DISCONNECT";

	/// <summary>
	/// Passed to Facebook login to attribute it to the settings screen.
	/// </summary>
	private readonly TriggeredByData _triggeredByData = new TriggeredByData(TriggeredByType.Settings, null);
	
	public void OnClickedChangeName()
	{
		MonoSingleton<LobbyUiManager>.instance.DisplaySetNamePopup();
		CloseSettingsPanel();
	}

	[SerializeField]
	private Toggle _musicToggleButton;
	[SerializeField]
	private Toggle _soundToggleButton;
	[SerializeField]
	private TextAdapter _socialNetworkNameText;
	[SerializeField]
	private TextAdapter _socialNetworkButtonText;
	[SerializeField]
	private Image _socialNetworkImage;
	[SerializeField]
	private Sprite _androidSocialSprite;
	[SerializeField]
	private Sprite _iosSocialSprite;
	[SerializeField]
	private Button _socialConnectButton;
	[SerializeField]
	private Button _facebookConnectButton;

	public void SocialConnectClicked()
	{
		// Disabled to block repeat clicks. It is re-enabled only when authentication fails; every
		// other path reloads the scene.
		_socialConnectButton.interactable = false;

		if (CobraSocialGameServicesManager.LocalUser == null)
		{
			CobraSocialGameServicesManager.Authenticate(SocialAuthenticationCallback);
		}
		else
		{
			// Disconnecting also reloads the preloader so the game restarts without the social
			// user.
			CobraSocialGameServicesManager.Disconnect();

			Scenes.LoadScene (CobraSceneType.Preloader);
		}
	}

	void SocialAuthenticationCallback(bool didAuthenticate)
	{
		if (!didAuthenticate)
		{
			var requestData = new BasicTextPopupRequest("Failed to connect", "Failed to connect to " + SocialPlatformName, PopupButtonType.Confirm, "SocialLoginFail");
			PopupManager.ShowPopup(requestData);
			_socialConnectButton.interactable = true;
			return;
		}

		Scenes.LoadScene (CobraSceneType.Preloader);
	}


	string SocialPlatformName
	{
		get
		{
			// Any platform other than Android, including the editor, gets the iOS service name.
			return Application.platform == RuntimePlatform.Android ? "Google Play" : "Game Center";
		}
	}

	[SerializeField]
	private TextAdapter _nameText;


	public void CloseSettingsPanel()
	{
		gameObject.SetActive(false);		
	}

	public void ToggleMusic()
	{
		SoundManager.SetIsMusicOn(_musicToggleButton.isOn);
	}

	public void ToggleSound()
	{
		SoundManager.SetIsSoundEffectsOn(_soundToggleButton.isOn);
	}

	void UpdateToggleButtons()
	{
		// Reads the current audio state into the toggles; ToggleMusic and ToggleSound write the
		// other way.
		_musicToggleButton.isOn = SoundManager.IsMusicOn;
		_soundToggleButton.isOn = SoundManager.IsSoundFxOn;
	}

	public static void Show()
	{
		SceneUtil.EnsureScenesLoadAdditiveBeforeAction(()=>{
			// The displayed name comes from the meta server login response at the moment the panel
			// opens.
			MonoSingleton<SettingsPanelUI>.instance._nameText.text = MetaServerWrapper.LoginResponse.Name;
			MonoSingleton<SettingsPanelUI>.instance.ShowInternal();
		}, 10);
	}

	void ShowInternal()
	{
		// Everything is synced before SetActive, so the first visible frame already shows the
		// current state.
		UpdateToggleButtons();
        SetupSocialButton();
        SetupFacebookButton();

		gameObject.SetActive(true);
	}
    

	[SerializeField]
	private TMPro.TextMeshProUGUI _facebookText;

	/// <summary>
	/// Sets up the Facebook button - disables it on iOS, displays logged in status
	/// </summary>
	private void SetupFacebookButton()
	{
		// The button is disabled only on iPhone. On other platforms its interactable state is left
		// as it was.
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			_facebookConnectButton.interactable = false;
		}

		_facebookText.text = FacebookWrapper.IsLoggedInToFacebook ? DISCONNECT : CONNECT;
	}

	/// <summary>
	/// Sets up the massive steaming mess that is the game center / play services button
	/// </summary>
	private void SetupSocialButton()
	{
		_socialNetworkNameText.text = SocialPlatformName;
		_socialNetworkButtonText.text = CobraSocialGameServicesManager.LocalUser != null ? DISCONNECT : CONNECT;
		_socialNetworkImage.sprite =  Application.platform == RuntimePlatform.Android ? _androidSocialSprite : _iosSocialSprite;
	}

	string EscapeUrl(string url)
	{
		return WWW.EscapeURL(url);
	}

	public void OnClickedSupport()
	{
		const string email = "game_support@studio.example";
		var subject = EscapeUrl ("Monster Blasters support request");

		// The body has prompt lines and blank space for the user, then a separator and diagnostics
		// gathered at click time.
		var stringBuilder = new System.Text.StringBuilder();

		AddEmailLine(stringBuilder, "In English, please describe your issue below:");
		AddEmailLine(stringBuilder);
		AddEmailLine(stringBuilder);
		AddEmailLine(stringBuilder);
		AddEmailLine(stringBuilder, "Please do not remove the text below this line");
		AddEmailLine(stringBuilder, "=============================================");
		AddEmailLine(stringBuilder, "UTC Time: {0}", DateTime.UtcNow);
		AddEmailLine(stringBuilder, "Game Version: {0} ({1})", StaticConfigurationManager.BuildConfiguration.BundleVersion, StaticConfigurationManager.SharedConfiguration.GameVersion);
		AddEmailLine(stringBuilder, "Game ID: {0}", MetaServerWrapper.LoginResponse.PlayerId);
		AddEmailLine(stringBuilder, "In game name: {0}", MetaServerWrapper.LoginResponse.Name);
		AddEmailLine(stringBuilder, "Device: {0}", SystemInfo.deviceModel);
		AddEmailLine(stringBuilder, "OS Version: {0}", SystemInfo.operatingSystem);
		AddEmailLine(stringBuilder, "NTVX: {0}", MetaServerWrapper.LoginResponse.DUP);

		// Subject and body are escaped so they can sit inside the mailto query string.
		var url = string.Format("mailto:{0}?subject={1}&body={2}", email, subject,EscapeUrl(stringBuilder.ToString()));
		
		Application.OpenURL(url);
	}

	public void OnClickedFacebookButton()
	{
		if (FacebookWrapper.IsLoggedInToFacebook)
		{
			FacebookWrapper.Logout();
		}
		else
		{
			FacebookWrapper.Login(true, _triggeredByData);
		}
	}

	/// <summary>
	/// The empty default gives a blank line. Every line passes through string.Format, so literal
	/// braces in it must be doubled.
	/// </summary>
	void AddEmailLine(System.Text.StringBuilder stringBuilder, string line = "", params object[] parameters)
	{
		stringBuilder.AppendLine(string.Format(line, parameters));
	}

	public void OnClickedTermsOfService()
	{
		Application.OpenURL("https://www.studio.example/terms-of-service/");
	}

	public void OnClickedPrivacyPolicy()
	{
		Application.OpenURL("https://www.studio.example/privacy-policy/");
	}

	protected override void InternalInit()
	{
		// Starts hidden; Show is the only path here that activates the panel.
		gameObject.SetActive(false);
	}

	protected override void InternalOnDestroy()
	{
		
	}
}
