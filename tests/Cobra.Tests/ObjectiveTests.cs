using System.Linq;
using System.Reflection;
using Assets.Scripts.Data;
using Assets.Scripts.Game.Objectives;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Score;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.UI.ScoreIndication;
using Assets.Scripts.Units;
using StateMachine.Base;
using Types;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace Cobra.Tests
{
    // The round's objectives as the map's data sets them (District_13: the monsters destroy the city, the
    // army kills the monsters), the city's buildings spawned from the block's cells, capture points and the score they
    // give, in a host round.
    public class ObjectiveTests : LaunchTest
    {
        private static GameStateType State => CobraStateMachine.Instance.GameState;

        private void StartRunningRound()
        {
            StartHost();
            RunUntil(() => State == GameStateType.Running && UnitManager.MonsterUnits.Count == 2, "the monsters in the running round");
        }

        // What the armory's unit selection does when the player, on the army side, picks the soldier; the round runs.
        private static BaseUnit StartRoundWithThePlayersSoldier()
        {
            RunUntil(() => PlayerControllerClient.Me != null && PlayerControllerClient.Me.UnitSelectionControllerClient.IsShowingUnitSelection, "the unit selection");
            PlayerControllerClient.Me.UnitSelectionControllerClient.SelectUnit(UnitType.Soldier, PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(UnitType.Soldier));
            RunUntil(() => State == GameStateType.Running && PlayerControllerClient.Me.Unit != null && UnitManager.MonsterUnits.Count == 2, "the player's soldier and the monsters");
            return PlayerControllerClient.Me.Unit;
        }

        // Puts these units on the capture point and all others far from it.
        private static void Stand(CapturePoint point, params BaseUnit[] onPoint)
        {
            foreach (var unit in UnitManager.AllUnits)
                unit.transform.position = onPoint.Contains(unit) ? point.transform.position : new Vector3(100f, 0f, -100f);
        }

        // The segment's buildings fall (the player's command that kills them all), each adds its
        // destruction value to the city objective and knocks over the props beside it, and the monsters score for the
        // defence point among them; both of the objective's steps complete, the monsters win before the time is up and
        // the meta server hears it: the army's players get the stars the monsters did not take.
        [Fact]
        public void DestroyingTheCityCompletesTheMonstersObjectiveAndEndsTheRoundWithTheirWin()
        {
            RoundOverPlayerResult gains = null;
            RoundOverData? roundOver = null;
            PlayerControllerClient.ReceivedRoundOverResults += (result, mutationPoints) => gains = result;
            BaseRoundOverState.RoundOverClient += data => roundOver = data;
            StartRunningRound();
            var city = Assert.IsType<DestroyCityGameObjective>(GameObjectiveManager.MonsterObjective);
            Assert.IsType<KillAllMonstersGameObjective>(GameObjectiveManager.ArmyObjective);
            Assert.Equal(4, Object.FindObjectsOfType<Building>().Count(building => building.DestructionValueType == DestructionValueType.Normal));
            Assert.NotNull(Object.FindObjectOfType<DefensePoint>());
            var prop = Object.FindObjectOfType<CityProp>();
            var monsters = UnitManager.MonsterUnits.ToList();

            StaticConfigurationManager.SharedConfiguration.DebugMode = true; // the command is a debug one
            try
            {
                PlayerControllerClient.Me.OwningProxy.CallCmdKillAllBuildings();
            }
            finally
            {
                StaticConfigurationManager.SharedConfiguration.DebugMode = false;
            }
            RunUntil(() => gains != null, "the round over gains");

            Assert.Equal(UnitMetaType.Monster, GameObjectiveManager.LastSideWon);
            Assert.Equal(2, city.CurrentStep);
            Assert.True(RoundTimeManager.Instance.RemainingTimeSyncVar > 0);
            Assert.True(roundOver.Value.DidMonstersWin);
            Assert.False(roundOver.Value.DidMyTeamWin);
            Assert.Equal(1, gains.StarPoints);
            Assert.False(prop.GetComponent<Rigidbody>().isKinematic); // knocked over by the building beside it
            Assert.All(monsters, monster => Assert.True(monster.GetComponent<UnitScoreManager>().RoundScore >= 300)); // the defence point's fall
        }

        // The capture point's rule: a capture point (a cell of the block) fills only while monsters stand in it alone. With a
        // soldier in it too it is contested: it does not fill and the soldier scores for holding it; once the monster is
        // alone it is captured within its capture time, leaves the manager's open points and the monster scores.
        [Fact]
        public void MonsterAloneInACapturePointCapturesItAndAContestingSoldierHoldsIt()
        {
            StartHost();
            var soldier = StartRoundWithThePlayersSoldier();
            var point = Object.FindObjectOfType<CapturePoint>();
            var monster = UnitManager.MonsterUnits[0];
            var captured = 0;
            point.Captured += _ => captured++;
            Assert.Contains(point, CapturePointManager.instance.CapturePoints);

            for (var frame = 0; frame < 60; frame++) // 15 seconds, more than the capture time
            {
                Stand(point, monster, soldier);
                EngineLoop.Frame();
            }
            Assert.False(point.IsCaptured);
            Assert.True(soldier.GetComponent<UnitScoreManager>().RoundScore > 0);

            RunUntil(() =>
            {
                Stand(point, monster);
                return point.IsCaptured;
            }, "the captured point");
            EngineLoop.RunFrames(3); // the capture's RPC reaches the host's own client too

            Assert.DoesNotContain(point, CapturePointManager.instance.CapturePoints);
            Assert.True(monster.GetComponent<UnitScoreManager>().RoundScore > 0);
            Assert.Equal(1, captured); // once on the host, server and client in one
        }

        // In play: the capture point stands on the monsters' way from their spawn (District_13). The player's
        // monster walks onto it by the stick, the monster bots come to it (their influence maps), and with no soldier in
        // it the point is captured within its capture time, the player's capture score reaching its client (its score popups).
        [Fact]
        public void MonsterPlayerWalksOntoTheCapturePointOnItsWayCapturesItAndGetsItsCaptureScore()
        {
            SpawnLocks = true;
            StartHost();
            RunUntil(() => PlayerControllerClient.Me != null && PlayerControllerClient.Me.OwningProxy != null, "the local player");
            PlayerControllerClient.Me.UnitSelectionControllerClient.SetMonsterOverride();
            RunUntil(() => State == GameStateType.UnitSelection && PlayerControllerClient.Me.UnitSelectionControllerClient.IsShowingUnitSelection, "the unit selection");
            PlayerControllerClient.Me.UnitSelectionControllerClient.SelectUnit(UnitType.Bruiser, PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(UnitType.Bruiser));
            RunUntil(() => State == GameStateType.Running && PlayerControllerClient.Me.Unit != null, "the player's monster in the running round");
            var monster = PlayerControllerClient.Me.Unit;
            var point = Object.FindObjectOfType<CapturePoint>();
            float captureScore = 0;
            PlayerScoreAccumulator.ScoreGained += (source, type, amount) => captureScore += type == ScoreGainType.CapturePoint ? amount : 0;

            RunUntil(() =>
            {
                var toPoint = point.transform.position - monster.transform.position;
                Stick(toPoint.magnitude > 1f ? new Vector2(toPoint.x, toPoint.z).normalized : Vector2.zero);
                return point.IsCaptured;
            }, "the captured point");
            Stick(Vector2.zero);

            Assert.True(point.IsMonsterInPoint(monster));
            Assert.True(captureScore > 0);
        }

        // On the client: the score the player's soldier gains on the server (for contesting a capture point) is
        // gathered by the player's score accumulator, sent to its client and shown as the combo score popup; while the
        // gains keep coming within the combo's window (the meta server's preloader data) the combo climbs past level 1.
        [Fact]
        public void ScoreThePlayersUnitGainsReachesItsClientAsAScorePopup()
        {
            StartHost();
            var soldier = StartRoundWithThePlayersSoldier();
            float gained = 0;
            PlayerScoreAccumulator.ScoreGained += (source, type, amount) => gained += amount;
            var point = Object.FindObjectOfType<CapturePoint>();
            var popup = (Text)Field(Field(Object.FindObjectOfType<ScoreIndicationView>(), "_scoreIndicationTypeComponent"), "_currentComboScoreText");

            RunUntil(() =>
            {
                Stand(point, UnitManager.MonsterUnits[0], soldier);
                return int.TryParse(popup.text, out var combo) && combo > 50; // combo level 2 of the default levels
            }, "the combo past its first level");
            Assert.True(gained > 50);
        }

        // The player's soldier walks up beside the mountable until its mount detector shows the mount button.
        private static GameObject ComeUpToTheMountButton(BaseUnit soldier, Transform mountable)
        {
            var button = (GameObject)Field(MountableUnitButton.instance, "_buttonGameobject");
            RunUntil(() =>
            {
                soldier.transform.position = mountable.position + Vector3.right * 1.5f;
                return button.activeSelf;
            }, "the mount button");
            return button;
        }

        // The player's soldier comes up to the gatling turret (a cell of the block); its mount detector finds the
        // free turret and shows the mount button. Pressing it asks the server, which swaps the soldier for the turret's
        // gunner: the turret is taken and turns with the gunner. Pressing it again leaves: the soldier is back, the turret free.
        [Fact]
        public void PlayerMountsTheGatlingTurretByItsButtonAndTheTurretTurnsWithTheGunner()
        {
            StartHost();
            var soldier = StartRoundWithThePlayersSoldier();
            var turret = Object.FindObjectOfType<GatlingTurret>();
            var button = ComeUpToTheMountButton(soldier, turret.transform).GetComponent<Button>();

            button.onClick.Invoke();
            RunUntil(() => PlayerControllerClient.Me.Unit is GatlingTurretGunner, "the player's gunner");
            var gunner = PlayerControllerClient.Me.Unit;
            Assert.False(turret.NetworkedMountableUnit.IsFree);
            Assert.Same(gunner, turret.NetworkedMountableUnit.AttachedGunner);

            gunner.HandleInput(new PlayerInputCommandInput(short.MaxValue, 90), true);
            EngineLoop.Frame();
            var turretBase = (Transform)Field(turret, "_baseTurret");
            Assert.NotEqual(Quaternion.identity, gunner.transform.rotation);
            Assert.Equal(gunner.transform.rotation, turretBase.rotation);

            button.onClick.Invoke();
            RunUntil(() => PlayerControllerClient.Me.Unit is Soldier && PlayerControllerClient.Me.Unit.Abilities.GetAbilityByType(AbilityType.M16) != null, "the player's armed soldier again");
            Assert.True(turret.NetworkedMountableUnit.IsFree);
        }

        // With the Humvee: a bot drives a Humvee (a unit a player owns; its gunner seat is mountable). The player's
        // soldier comes up to it and the mount button shows; pressing it makes the player the Humvee's gunner and takes
        // the seat, whose two weapons (the gunner's built-in abilities) are on its buttons: the laser and the cannon's
        // rockets, fired from the Humvee's cannon, hit the monster ahead. Pressing the mount button again leaves: the
        // soldier is back and the seat free.
        [Fact]
        public void PlayerMountsTheHumveesGunnerSeatByItsButtonAndLeavesIt()
        {
            StartHost();
            var soldier = StartRoundWithThePlayersSoldier();
            var driver = Assets.Scripts.Networking.ServerPlayerManager.AllBotPlayers.First(bot => bot.Unit != null);
            NetworkServer.Destroy(driver.Unit.gameObject);
            BaseUnit humvee = null;
            driver.SpawnUnit(new UnitEquippedItems(UnitType.Humvee)).Done(unit => humvee = unit);
            RunUntil(() => humvee != null, "the bot's Humvee");
            var seat = ((Humvee)humvee).NetworkedMountableUnit;
            var button = ComeUpToTheMountButton(soldier, humvee.transform);

            button.GetComponent<Button>().onClick.Invoke();
            RunUntil(() => PlayerControllerClient.Me.Unit is HumveeGunner, "the player's gunner");
            Assert.False(seat.IsFree);
            Assert.Same(PlayerControllerClient.Me.Unit, seat.AttachedGunner);
            Assert.Same(humvee, ((HumveeGunner)PlayerControllerClient.Me.Unit).AttachedHumvee);
            RunUntil(() => button.activeSelf && (MountableUnitButtonType)Field(MountableUnitButton.instance, "_buttonType") == MountableUnitButtonType.Leave, "the leave button");
            var monster = UnitManager.MonsterUnits[0];
            foreach (var other in UnitManager.AllUnits.Where(unit => unit != humvee && unit != monster && !(unit is HumveeGunner)))
                other.transform.position = new Vector3(-100f, 0f, 100f);
            monster.transform.position = humvee.transform.position + humvee.transform.forward * 6f;
            var life = monster.Damageable.CurrentLife;

            Hold(0, true); // the laser, held
            RunUntil(() => monster.Damageable.CurrentLife < life, "the laser's hit");
            Hold(0, false);
            life = monster.Damageable.CurrentLife;
            Hold(1, true); // the cannon's rocket barrage
            EngineLoop.RunFrames(1);
            Hold(1, false);
            RunUntil(() => monster.Damageable.CurrentLife < life, "the rockets' blasts");

            button.GetComponent<Button>().onClick.Invoke();
            RunUntil(() => PlayerControllerClient.Me.Unit is Soldier, "the player's soldier again");
            Assert.True(seat.IsFree);
            Assert.Null(seat.AttachedGunner);
        }

        private static object Field(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }
}
