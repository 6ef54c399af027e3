using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.UI.ScoreScreen;
using Assets.Scripts.UI.RoundEnd;
using Assets.Scripts.UI.RoundEnd.New;
using Assets.Scripts.Utils;
using Assets.Scripts.Units;
using Assets.Scripts.Score;
using Assets.Scripts.Weapons;
using MideRel.Utils;
using StateMachine.Base;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

namespace Cobra.Tests
{
    // A round in one process, started as `-t Host` starts it: the preloader loads the Game scene
    // and WelrenexNetworkManager hosts (server and local client); the server starts against the meta stand-in, the
    // local player logs in to the meta server and then to the game server, bots fill the round and the state machine
    // runs its states. Frames are a quarter second, so a round's minute passes in a few seconds.
    public class RoundTests : LaunchTest
    {
        private static GameStateType State => CobraStateMachine.Instance.GameState;

        private PlayerControllerServer HumanPlayer => ServerPlayerManager.AllHumanPlayers.SingleOrDefault();

        // What -t Server -g <port> does: GameLift on, the port taken, the Game scene, then the dedicated server.
        private void StartServer(int port)
        {
            StaticConfigurationManager.SharedConfiguration.GameLiftEnabled = true;
            WelrenexNetworkManager.GameliftPort = port;
            LoadGameScene();
            WelrenexNetworkManager.Instance.Server();
        }

        // What the armory's unit selection does when the player, on the army side, picks the soldier with its equipped
        // weapons; then the server spawns it.
        private void SelectTheSoldier()
        {
            RunUntil(() => State == GameStateType.UnitSelection && PlayerControllerClient.Me.UnitSelectionControllerClient.IsShowingUnitSelection, "the unit selection");
            Assert.False(HumanPlayer.UnitSelectionControllerServer.IsSelectingMonster);

            var equipped = PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(UnitType.Soldier);
            PlayerControllerClient.Me.UnitSelectionControllerClient.SelectUnit(UnitType.Soldier, equipped);
            RunUntil(() => HumanPlayer.Unit != null && HumanPlayer.Unit.Abilities.GetAbilityByType(AbilityType.M16) != null, "the player's armed unit");
        }

        [Fact]
        public void HostPlayerLogsInThroughItsProxyAndTheServerLogsItInToTheMetaServer()
        {
            StartHost();
            RunUntil(() => HumanPlayer != null && HumanPlayer.IsLoggedIn && PlayerControllerClient.Me != null, "the player's server login");

            var player = MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier);
            Assert.Equal((string)player["PlayerId"], HumanPlayer.PlayerId);
            Assert.Equal(MetaServerWrapper.LoginResponse.SessionToken, HumanPlayer.SessionToken);
            Assert.Contains("v1/internal_login", MetaServer.ReceivedPaths);
            Assert.Same(HumanPlayer, PlayerControllerClient.Me.ServerController);
        }

        [Fact]
        public void ServerStartsOnTheMetaServersParamsAndTheRoundRunsWithBots()
        {
            StartHost();
            RunUntil(() => State == GameStateType.Running, "the running round");

            var paths = MetaServer.ReceivedPaths.ToList();
            Assert.True(paths.IndexOf("v1/server_start") >= 0 && paths.IndexOf("v1/server_start") < paths.IndexOf("v1/round_start"));
            Assert.Single(paths, "v1/round_start");
            Assert.Equal(60, GlobalConfigManager.instance.RoundTime);
            Assert.Equal(4, ServerPlayerManager.PlayerCount);
            Assert.Equal(3, ServerPlayerManager.AllBotPlayers.Count());
        }

        private static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

        // Through the round's end: the round runs out of time and the army wins; the winner goes to the
        // meta server, the rewards it grants reach the player; the score screen shows the round's leaderboards (the
        // players and bots with their round scores, the player's own line), then the rewards, and the top bar the new
        // balance and rank; the army's win sequence starts.
        [Fact]
        public void RoundThatRunsOutOfTimeIsWonByTheArmyAndTheScoreScreenShowsTheLeaderboardsThenTheRewards()
        {
            RoundOverPlayerResult gains = null;
            RoundOverData? roundOver = null;
            ScoreScreenLeaderboardsModel leaderboards = null;
            var errors = new System.Collections.Generic.List<string>();
            PlayerControllerClient.ReceivedRoundOverResults += (result, mutationPoints) => gains = result;
            RoundEndEventsListener.LeaderboardsModelReceived += model => leaderboards = model;
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception || message.Contains("Exception")) errors.Add(message); };
            StartHost(withLobbysScreens: true);
            BaseRoundOverState.RoundOverClient += data => roundOver = data;
            CobraStateMachine.GameStateChanged += state => { if (state == GameStateType.RoundOver) errors.Clear(); }; // the round end's path
            PlayAs(UnitType.Soldier);
            RunUntil(() => State == GameStateType.Running, "the running round");
            var cashBefore = (int)MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier)["PlayerData"]["Cash"];
            var view = Object.FindObjectOfType<ScoreScreenView>();

            RunUntil(() => view.State == ScoreScreenState.Leaderboards, "the score screen's leaderboards");
            Assert.True(Field<GameObject>(view, "_rootCanvasGameObject").activeSelf);
            Assert.Equal(GameStateType.RoundOver, State);
            Assert.Equal(UnitMetaType.Army, GameObjectiveManager.LastSideWon);
            Assert.True(MonoSingleton<CameraManager>.instance.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ArmyWon")); // the win sequence
            Assert.False(roundOver.Value.DidMonstersWin);
            Assert.True(roundOver.Value.DidMyTeamWin);
            var lines = Field<ScoreScreenLeaderboardsItemView[]>(Field<ScoreScreenLeaderboardsView>(view, "_leaderboardsView"), "_armyLeaderboards");
            var army = leaderboards.ArmyLeaderboards.Where(line => line != null).ToArray();
            Assert.Equal(ScoreManager.Instance.GetArmyScoreDatas().Select(data => data.PlayerScore.Name), army.Select(line => line.Nickname));
            var mine = army.Single(line => line.IsLocalPlayer);
            Assert.Equal(HumanPlayer.PlayerName, mine.Nickname);
            Assert.Equal(leaderboards.LocalPlayerPosition, System.Array.IndexOf(army, mine) + 1);
            Assert.Equal(army.Select(line => line.Nickname), lines.Where(line => line.gameObject.activeSelf).Select(line => Field<TMPro.TextMeshProUGUI>(line, "_nickNameText").text));
            Assert.Equal(ScoreManager.Instance.GetAllMonstersData().Select(data => data.PlayerScore.Name), leaderboards.MonstersLeaderboards.Select(line => line.Nickname));
            Assert.Equal(2, leaderboards.MonstersLeaderboards.Length);

            RunUntil(() => view.State == ScoreScreenState.RewardsHold, "the score screen's rewards");
            var cash = (int)MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier)["PlayerData"]["Cash"];
            Assert.Equal(HumanPlayer.PlayerId, gains.Id);
            Assert.Equal(cash, gains.Cash);
            Assert.True(gains.Cash > cashBefore);
            var rewards = Field<ScoreScreenRewardsView>(view, "_rewardsView");
            Assert.Equal((gains.Cash - cashBefore).ToString(), Field<TMPro.TextMeshProUGUI>(rewards, "_coinsText").text);
            Assert.Equal(gains.RankPoints.ToString(), Field<TMPro.TextMeshProUGUI>(rewards, "_rankText").text);

            var balance = MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi;
            RunUntil(() => PlayerMetaStateClientManager.PlayerRank == gains.TotalRankPoints, "the player's new rank");
            Assert.Equal(gains.Cash.ToString("N0"), balance.CurrencyAmountText.text);
            Assert.StartsWith(gains.TotalRankPoints + "/", Field<UnityEngine.UI.Text>(balance, "_rankAndNextAreanRankText").text);
            Assert.Equal(gains.Cash, PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash);
            Assert.Empty(errors);

            RunUntil(() => State == GameStateType.Running, "the next round");
            Assert.False(Field<GameObject>(view, "_rootCanvasGameObject").activeSelf);
        }

        [Fact]
        public void DedicatedServerListensOnItsPortOnceTheMetaServerConfirmsItsStart()
        {
            StartServer(7931);
            RunUntil(() => CobraStateMachine.Instance.CurrentGameState != null, "the idle server");

            Assert.Equal(GameStateType.IdleGameServer, State);
            Assert.True(NetworkServer.active);
            Assert.Equal(7931, WelrenexNetworkManager.Instance.networkPort);
            Assert.Contains("v1/server_start", MetaServer.ReceivedPaths);
            Assert.False(EngineLoop.QuitRequested);
        }

        [Fact]
        public void DedicatedServerQuitsWhenItsStartIsRefused()
        {
            MetaServer.Stop();
            StartServer(7932);
            RunUntil(() => EngineLoop.QuitRequested, "the server quitting");

            Assert.Null(CobraStateMachine.Instance.CurrentGameState);
        }

        [Fact]
        public void PlayerLeavingTheRoundIsReportedAndTheServerGoesBackToIdle()
        {
            StartHost();
            RunUntil(() => State == GameStateType.Running, "the running round");
            var playerId = HumanPlayer.PlayerId;

            PlayerLeftResponse left = null;
            WelrenexNetworkManager.Instance.WhenPlayerLeft(playerId).Then(response => left = response);

            PlayerControllerClient.Me.ForceClientDisconnect(true);
            RunUntil(() => left != null, "the meta server's answer to the player leaving");

            Assert.Equal(GameStateType.IdleGameServer, State);
            Assert.Equal(0, ServerPlayerManager.HumanPlayersCount);
            Assert.Null(MetaServer.GetPlayer(playerId)["GameSessionId"]);
        }
    
        // The player's debug command to kill the monsters goes through its proxy to the server,
        // the monsters die, the army's objective (kill all monsters) completes and the round is over before its time.
        [Fact]
        public void KillingAllMonstersCompletesTheArmysObjectiveAndEndsTheRoundEarly()
        {
            StaticConfigurationManager.SharedConfiguration.DebugMode = true;
            try
            {
                StartHost();
                RunUntil(() => State == GameStateType.Running && UnitManager.MonsterUnits.Count == 2, "the monsters in the running round");

                PlayerControllerClient.Me.OwningProxy.CallCmdForceKillMonsters();
                RunUntil(() => State == GameStateType.RoundOver, "the round over");

                Assert.Equal(UnitMetaType.Army, GameObjectiveManager.LastSideWon);
                Assert.Empty(UnitManager.MonsterUnits);
                Assert.True(RoundTimeManager.Instance.RemainingTimeSyncVar > 0);
            }
            finally
            {
                StaticConfigurationManager.SharedConfiguration.DebugMode = false;
            }
        }

        [Fact]
        public void DebugKillCommandsAreRefusedOutsideDebugMode()
        {
            StartHost();
            RunUntil(() => State == GameStateType.Running && UnitManager.MonsterUnits.Count == 2, "the monsters in the running round");

            PlayerControllerClient.Me.OwningProxy.CallCmdForceKillMonsters();
            PlayerControllerClient.Me.OwningProxy.CallCmdKillAllBuildings();
            EngineLoop.RunFrames(5);

            Assert.Equal(GameStateType.Running, State);
            Assert.All(UnitManager.MonsterUnits, monster => Assert.True(monster.Damageable.IsAlive));
            Assert.All(Object.FindObjectsOfType<Building>(), building => Assert.True(building.Damageable.IsAlive));
        }
    
        // The soldier's fire input reaches its main weapon, whose hitscan shot hits the monster in front
        // of it, and the damage it inflicted scores for the player.
        [Fact]
        public void HitscanShotFromThePlayersSoldierDamagesTheMonsterInFrontAndScores()
        {
            StartHost();
            SelectTheSoldier();
            RunUntil(() => State == GameStateType.Running && UnitManager.MonsterUnits.Count == 2, "the monsters in the running round");
            EngineLoop.RunFrames(2); // the weapons start
            var soldier = HumanPlayer.Unit;
            var monster = UnitManager.MonsterUnits[0];
            soldier.transform.position = Vector3.zero;
            soldier.transform.rotation = Quaternion.identity;
            monster.transform.position = new Vector3(0f, 0f, 5f);
            foreach (var other in UnitManager.AllUnits.Where(unit => unit != soldier && unit != monster))
                other.transform.position = new Vector3(100f, 0f, -100f); // none in the line of fire
            var life = monster.Damageable.CurrentLife;

            soldier.HandleInput(new PlayerInputCommandInput(0, short.MaxValue) { IsFire1 = true }, true);
            EngineLoop.RunFrames(2);

            Assert.True(monster.Damageable.CurrentLife < life);
            Assert.Equal(life - monster.Damageable.CurrentLife, ScoreManager.Instance.GetPlayerTotalDamage(HumanPlayer), 0.001);
            Assert.True(soldier.GetComponent<UnitScoreManager>().RoundScore > 0);
        }
    
        // The rule a weapon rests on: its cooldown, counted in the unit's input ticks. A shot right after another does
        // nothing more; once the cooldown has passed the weapon fires again.
        [Fact]
        public void WeaponWaitsForItsCooldownBetweenShots()
        {
            StartHost();
            SelectTheSoldier();
            RunUntil(() => State == GameStateType.Running && UnitManager.MonsterUnits.Count == 2, "the monsters in the running round");
            EngineLoop.RunFrames(2);
            var soldier = HumanPlayer.Unit;
            var monster = UnitManager.MonsterUnits[0];
            soldier.transform.position = Vector3.zero;
            soldier.transform.rotation = Quaternion.identity;
            monster.transform.position = new Vector3(0f, 0f, 5f);
            var fire = new PlayerInputCommandInput(0, short.MaxValue) { IsFire1 = true };

            soldier.HandleInput(fire, true);
            var afterFirstShot = monster.Damageable.CurrentLife;
            soldier.HandleInput(fire, true);
            Assert.Equal(afterFirstShot, monster.Damageable.CurrentLife);

            for (var tick = 0; tick < 100; tick++) // two seconds of input ticks without firing
                soldier.HandleInput(new PlayerInputCommandInput(0, short.MaxValue), true);
            soldier.HandleInput(fire, true);
            Assert.True(monster.Damageable.CurrentLife < afterFirstShot);
        }
    }
}
