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
    // Jobs E26-E33 and 0b: a round in one process, started as `-t Host` starts it: the preloader loads the Game scene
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

        [Fact]
        public void RoundThatRunsOutOfTimeIsWonByTheArmyReportedAndRewardsReachThePlayer()
        {
            RoundOverPlayerResult gains = null;
            RoundOverData? roundOver = null;
            PlayerControllerClient.ReceivedRoundOverResults += (result, mutationPoints) => gains = result;
            BaseRoundOverState.RoundOverClient += data => roundOver = data;
            StartHost();
            RunUntil(() => State == GameStateType.Running, "the running round");
            var cashBefore = (int)MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier)["PlayerData"]["Cash"];

            RunUntil(() => gains != null, "the round over gains");

            Assert.Equal(GameStateType.RoundOver, State);
            Assert.Equal(UnitMetaType.Army, GameObjectiveManager.LastSideWon);
            Assert.False(roundOver.Value.DidMonstersWin);
            Assert.True(roundOver.Value.DidMyTeamWin);
            Assert.Equal(HumanPlayer.PlayerId, gains.Id);
            Assert.Equal((int)MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier)["PlayerData"]["Cash"], gains.Cash);
            Assert.True(gains.Cash > cashBefore);

            RunUntil(() => State == GameStateType.Running, "the next round");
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
    
        // Jobs H46, F39 and E31: the player's debug command to kill the monsters goes through its proxy to the server,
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
        public void DebugKillCommandIsRefusedOutsideDebugMode()
        {
            StartHost();
            RunUntil(() => State == GameStateType.Running && UnitManager.MonsterUnits.Count == 2, "the monsters in the running round");

            PlayerControllerClient.Me.OwningProxy.CallCmdForceKillMonsters();
            EngineLoop.RunFrames(5);

            Assert.Equal(GameStateType.Running, State);
            Assert.All(UnitManager.MonsterUnits, monster => Assert.True(monster.Damageable.IsAlive));
        }
    
        // Jobs F34 and H49: the soldier's fire input reaches its main weapon, whose hitscan shot hits the monster in front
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
            Assert.Equal(life - monster.Damageable.CurrentLife, ScoreManager.Instance.GetPlayerTotalDamage(HumanPlayer), 3);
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
