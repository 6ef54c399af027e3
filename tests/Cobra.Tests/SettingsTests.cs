using System.Collections.Generic;
using System.Net;
using System.Reflection;
using Assets.Scripts.Managers;
using Assets.Scripts.UI;
using Assets.Scripts.Networking.Meta;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Cobra.Tests
{
    // The settings and debug panels the lobby opens (scene 10), and the settings they read and change.
    public class SettingsTests : LaunchTest
    {
        // After the player names themselves, the settings button opens the panel with that name; its support button
        // opens a mail to support that carries the game version and the player's id.
        [Fact]
        public void TheSettingsPanelShowsTheNameAndItsSupportMailCarriesThePlayersId()
        {
            Launch();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");
            var nameCanvas = MonoSingleton<LobbyUiManager>.instance.EnterNameCanvas;
            Field<InputField>(nameCanvas, "_nameInputField").text = "Ranger";
            Field<Button>(nameCanvas, "_confirmButton").onClick.Invoke();
            RunUntil(() => MetaServerWrapper.LoginResponse.Name == "Ranger", "the name");

            PressButton(Object.FindObjectOfType<Assets.Scripts.UI.LobbyUI>(), "SettingsButton");
            RunUntil(() => MonoSingleton<SettingsPanelUI>.instance != null && MonoSingleton<SettingsPanelUI>.instance.gameObject.activeSelf, "the settings panel");
            var opened = new List<string>();
            Application.LogCallback openedUrl = (message, stack, type) => { if (message.StartsWith("Application.OpenURL: ")) opened.Add(WebUtility.UrlDecode(message)); };
            Application.logMessageReceived += openedUrl;
            MonoSingleton<SettingsPanelUI>.instance.transform.Find("SupportButton").GetComponent<Button>().onClick.Invoke();
            Application.logMessageReceived -= openedUrl;

            Assert.Equal("Ranger", Field<TextAdapter>(MonoSingleton<SettingsPanelUI>.instance, "_nameText").text);
            var mail = Assert.Single(opened);
            Assert.StartsWith("Application.OpenURL: mailto:game_support@studio.example?subject=Monster Blasters support request", mail);
            Assert.Contains("Game ID: " + MetaServerWrapper.LoginResponse.PlayerId, mail);
            Assert.Contains("Game Version: 1.0 (1)", mail);
        }

        // The debug panel opens only in a debug build; there its toggles switch the client's settings (the dev server).
        [Fact]
        public void TheDebugPanelOpensOnlyInDebugModeAndItsTogglesChangeTheSettings()
        {
            Launch();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");
            DebugButton.onClick.Invoke();
            RunUntil(() => MonoSingleton<global::UI.DebugPanelUI>.instance != null, "the lobby's extra panels");
            EngineLoop.RunFrames(2);
            Assert.False(MonoSingleton<global::UI.DebugPanelUI>.instance.gameObject.activeSelf);

            var shared = StaticConfigurationManager.SharedConfiguration;
            var client = StaticConfigurationManager.ClientConfiguration;
            try
            {
                shared.DebugMode = true;
                var panel = MonoSingleton<global::UI.DebugPanelUI>.instance;
                DebugButton.onClick.Invoke();
                Assert.True(panel.gameObject.activeSelf);
                Field<Toggle>(panel, "_devServerToggle").isOn = true;
                Assert.True(client.UseDevServer);
            }
            finally
            {
                shared.DebugMode = false;
                client.UseDevServer = false;
            }
        }

        private static Button DebugButton => MonoSingleton<LobbyUiManager>.instance.transform.Find("DebugButton").GetComponent<Button>();

        private static T Field<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }
}
