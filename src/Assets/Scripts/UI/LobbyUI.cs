using System;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Tutorial;
using Assets.Scripts.UI.Lobby;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Assets.Scripts.UI
{
    // The lobby screen's own layout and its Battle (play) button, which starts a round:
    // matchmaking on the meta server, or the local tutorial round while the tutorial runs.
    public class LobbyUI : MonoSingleton<LobbyUI>
    {
        #region Inspector

        [SerializeField]
        private Button _playButton;

        [Tooltip("The lobby's regular layout, hidden while the tutorial completion popup shows")]
        [SerializeField]
        private GameObject _defaultLobbyLayout;

        #endregion

        #region Events

        public static event Action OnBattleClicked;

        #endregion

        #region MonoBehaviour

        protected override void InternalInit()
        {
            SetPlayButton(TutorialFlowManager.IsPlayButtonActive);
        }

        // The tutorial's lobby phases go on from the ones the meta server saved as the lobby opens (the steps start the
        // phases after their first one), once the flow controller's and the popups' scenes are up.
        private void Start()
        {
            if (TutorialFlowManager.IsTutorialActive)
            {
                Assets.Scripts.Utils.SceneUtil.EnsureScenesLoadAdditiveBeforeAction(() =>
                {
                    MonoSingleton<TutorialFlowManager>.instance.TutorialCompleted += OnTutorialCompleted;
                    MonoSingleton<TutorialFlowManager>.instance.StartLobbyFlow();
                    SetPlayButton(TutorialFlowManager.IsPlayButtonActive);
                }, MetaScenes.Tutorial, SceneDependency.MetaUi);
            }
        }

        protected override void InternalOnDestroy()
        {
            if (MonoSingleton<TutorialFlowManager>.instance != null)
            {
                MonoSingleton<TutorialFlowManager>.instance.TutorialCompleted -= OnTutorialCompleted;
            }
        }

        // Battle turns on when the tutorial's last phase ends it (the client is then in the regular game)
        private void OnTutorialCompleted()
        {
            SetPlayButton(TutorialFlowManager.IsPlayButtonActive);
        }

        #endregion

        #region Functions

        public void SetPlayButton(bool isActive)
        {
            _playButton.interactable = isActive;
        }

        public void EnableDefaultLobbyLayout(bool isEnabled)
        {
            _defaultLobbyLayout.SetActive(isEnabled);
        }

        public void SetVisiblity(bool isVisible)
        {
            gameObject.SetActive(isVisible);
        }

        // Wired to the friends button's click
        public void OnClickedFriends()
        {
            Social.FriendsPanel.Show();
        }

        // Wired to the settings button's click
        public void OnClickedSettings()
        {
            SettingsPanelUI.Show();
        }

        // Wired to the Battle button's click
        public void OnClickedBattle()
        {
            if (!_playButton.interactable || MetaServerWrapper.IsConnectingToGameServer)
            {
                return;
            }

            OnBattleClicked.SafeInvoke();

            if (TutorialFlowManager.IsTutorialActive)
            {
                // tutorial rounds run on a local host (WelrenexNetworkManager.Start hosts while the tutorial is on)
                Scenes.LoadScene(global::Types.CobraSceneType.Game);
                return;
            }

            WaitingCanvas.ShowConnectingMessage().Done(() =>
                MetaServerWrapper.GetGameServerToConnect(!StaticConfigurationManager.SharedConfiguration.GameLiftEnabled, GetGameServerToConnectCallback));
        }

        private void GetGameServerToConnectCallback(Response<MatchmakingResponse> response)
        {
            if (response.IsOk && response.ResponseData.IsOk)
            {
                MatchmakingResponse matchmake = response.ResponseData;
                WelrenexNetworkManager.ConnectToGameServer(matchmake.ServerUrl, matchmake.Port, matchmake.GameSessionId, matchmake.PlayerSessionId);
                return;
            }

            if (MonoSingleton<WaitingCanvas>.instance != null)
            {
                MonoSingleton<WaitingCanvas>.instance.Close();
            }

            if (response.IsOk && response.ResponseData.StatusCode == StatusCodeType.InvalidGameVersion)
            {
                PopupUtils.ShowNewGameVersionPopup();
                return;
            }

            PopupManager.ShowPopup(new BasicTextPopupRequest("Failed to find a game",
                "Something went wrong, please try again later", PopupButtonType.Confirm, "MatchmakingFailed"));
        }

        #endregion
    }
}
