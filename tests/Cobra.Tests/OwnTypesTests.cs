using System;
using System.Linq;
using Assets.Scripts.Abilities;
using Assets.Scripts.FX;
using Assets.Scripts.Messages;
using Assets.Scripts.UI;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace Cobra.Tests
{
    // The game's own utilities under the jobs that rest on them. Here MonoSingleton's lifetime: a lobby manager handed over
    // when the game returns to the preloader (Scenes.LoadScene) and logs in again.
    public class OwnTypesTests : LaunchTest
    {
        [Fact]
        public void ReturningToThePreloaderHandsTheLobbyManagerOverToTheNewLobby()
        {
            int exited = 0, entered = 0;
            Action onExited = () => exited++, onEntered = () => entered++;
            Launch();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");
            var firstLobby = MonoSingleton<LobbyUiManager>.instance;
            var topBar = MonoSingleton<MetaTopBarUIManager>.instance;
            LobbyUiManager.ExitedLobby += onExited;
            LobbyUiManager.EnteredLobby += onEntered;
            try
            {
                Scenes.LoadScene(Types.CobraSceneType.Preloader);
                RunUntil(() => PlayerStart.IsLobbyUp() && MonoSingleton<LobbyUiManager>.instance != firstLobby, "the lobby after a new login");
                EngineLoop.Frame(); // the new lobby's Start
            }
            finally
            {
                LobbyUiManager.ExitedLobby -= onExited;
                LobbyUiManager.EnteredLobby -= onEntered;
            }

            var lobby = MonoSingleton<LobbyUiManager>.instance;
            Assert.True(firstLobby == null, "the first lobby's manager is destroyed with its scene");
            Assert.NotNull(lobby);
            Assert.Equal((1, 1), (exited, entered));
            Assert.Same(topBar, MonoSingleton<MetaTopBarUIManager>.instance);
            Assert.Equal(2, MetaServer.ReceivedPaths.Count(path => path == "v2/login"));

            // The top bar's screen buttons now switch the new lobby.
            topBar.OnClickedMetaScreenButton((int)MetaScreenType.Store);
            Assert.False(lobby.gameObject.activeSelf);
            topBar.OnClickedMetaScreenButton((int)MetaScreenType.Lobby);
            Assert.True(lobby.gameObject.activeSelf);
        }
    }

    // The round's start countdown (StartingGameUIController on the server's GameStartingMessage): SoundManager's pool of
    // one-shot sources and FastTween's pulse under it.
    public class CountdownTests : EngineTest
    {
        private static OneShotAudioSource SourcePrefab(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<AudioSource>();
            return go.AddComponent<OneShotAudioSource>();
        }

        [Fact]
        public void TheStartCountdownTicksThroughOneReusedSoundSourceAndEachPulseEndsAtTheTextsSize()
        {
            var tick = new AudioClip { length = 0.2f };
            SceneObject<SoundManager>("SoundManager", ("_sfxAudioSourcePrefab", SourcePrefab("3D sfx")), ("_2dsfxAudioSourcePrefab", SourcePrefab("2D sfx")));
            var timerObject = new GameObject("Timer");
            timerObject.AddComponent<Text>();
            var timerText = timerObject.AddComponent<TextAdapter>();
            var timer = timerObject.AddComponent<TimerText>();
            SetField(timer, "_tickAudioClip", tick);
            var container = new GameObject("GameStarting");
            var controller = SceneObject<StartingGameUIController>("StartingGameUI", ("_gameStartingContainer", container),
                ("_gameStartingTimer", timer), ("_gameStartingText", new GameObject("Title").AddComponent<Text>()));
            EngineLoop.Frame();

            controller.ShowGameStarting(new GameStartingMessage((short)UnitType.Soldier, 3f, 0));
            Assert.True(container.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => !container.activeSelf, 200), "the countdown's end");

            Assert.Equal("1", timerText.text);
            Assert.Equal(1f, timerText.rectTransform.localScale.x);
            var sources = GameObject.Find("2D sfx Pool").GetComponentsInChildren<OneShotAudioSource>(true);
            Assert.Equal(10, sources.Length);
            Assert.Single(sources, source => source.GetComponent<AudioSource>().clip == tick);
            Assert.All(sources, source => Assert.False(source.gameObject.activeSelf));
        }
    }

    // An ability's activation gated by its Cooldown, recharged by the ability system's fixed tick.
    public class AbilityCooldownTests : EngineTest
    {
        [Fact]
        public void AnAbilityActivatesAgainOnlyOnceItsCooldownHasBeenTickedAway()
        {
            var unit = new GameObject("Unit");
            unit.AddComponent<NetworkIdentity>();
            var abilityObject = new GameObject("Shield");
            abilityObject.SetActive(false);
            abilityObject.transform.SetParent(unit.transform, false);
            abilityObject.AddComponent<Cooldown>().CooldownTime = 1f;
            var shield = abilityObject.AddComponent<PersonalShieldAbility>();
            SetField(shield, "_modelEnabled", false);
            abilityObject.SetActive(true);
            EngineLoop.Frame();
            int activations = 0;
            shield.Activated += () => activations++;

            Assert.True(shield.TryActivate(true));
            Assert.False(shield.TryActivate(true));
            for (int tick = 1; tick < 50; tick++) shield.Tick(true); // 0.98 s of 0.02 s ticks
            Assert.False(shield.TryActivate(true));
            shield.Tick(true);
            Assert.True(shield.TryActivate(true));
            Assert.Equal(2, activations);
        }
    }
}
