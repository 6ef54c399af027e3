/*
 * Shows two lobby popups, each only after the LobbyUi scene has been ensured loaded additively.
 * Each is dropped with an error log if PopupManager.instance is still null at that point. The
 * version popup can only be left through Confirm, which opens the platform's store page and quits.
 * The connection popup keeps the request's default closing behaviour.
 */
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Utils
{
    public static class PopupUtils
    {
        public static void ShowNewGameVersionPopup()
        {
            SceneUtil.EnsureScenesLoadAdditiveBeforeAction(() =>
            {
                if (PopupManager.instance == null)
                {
                    Debug.LogError("Unable to ShowNewGameVersionPopup because PopupManager.instance is null");
                    return;
                }

                // All three close paths are turned off, so Confirm is the only way out of this
                // popup.
                BasicTextPopupRequest request = new BasicTextPopupRequest(
                    "New game version",
                    "Please update the game to the latest version",
                    PopupButtonType.Confirm,
                    "LoginFailed_OldGameVersion")
                {
                    HasCloseButton = false,
                    BackgroundClickCloses = false,
                    BodyClickCloses = false,
                    ConfirmClickedCallback = (BasePopupRequest a) =>
                    {
                        string iosUrl = "https://ios-store.example/app/mobile-game/id0000000000";
                        string androidUrl =
                            "https://android-store.example/app/details?id=com.example.mobilegame";

                        // iPhone players get the iOS store page; every other platform, the editor
                        // included, gets the Android one.
                        Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer ? iosUrl : androidUrl);

                        // The app quits right after opening the store page, so the current build
                        // cannot go on running.
                        Application.Quit();
                    }
                };
                PopupManager.ShowPopup(request);
            }, SceneUtil.SceneId.LobbyUi);
        }

        public static void ShowNoInternetConnectionPopup()
        {
            SceneUtil.EnsureScenesLoadAdditiveBeforeAction(() =>
            {
                if (PopupManager.instance == null)
                {
                    Debug.LogError("Unable to ShowNoInternetConnectionPopup because PopupManager.instance is null");
                    return;
                }

                BasicTextPopupRequest request = new BasicTextPopupRequest(
                    "No internet connection",
                    "Please check your internet connection and try again",
                    PopupButtonType.Confirm,
                    "NoInternetConnection");
                PopupManager.ShowPopup(request);
            }, SceneUtil.SceneId.LobbyUi);
        }
    }
}
