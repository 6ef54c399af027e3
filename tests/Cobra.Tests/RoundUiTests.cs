using System.Linq;
using System.Reflection;
using Assets.Scripts.Data;
using Assets.Scripts.Bonus;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.UI.MiniMap;
using Assets.Scripts.Units;
using Assets.Scripts.Weapons;
using MideRel.Utils;
using StateMachine.Base;
using UI.MiniMap;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Cobra.Tests
{
    // On the player's client in a host round: the unit selection screen and the mini-map.
    public class RoundUiTests : LaunchTest
    {
        private PlayerControllerServer HumanPlayer => ServerPlayerManager.AllHumanPlayers.SingleOrDefault();

        // A host round (as StartHost) on a client that went through the preloader's client start: the touch trap scene it
        // loads first (the meta top bar) stays, and the game loads the Game scene beside it.
        private void StartHostAfterTheClientStart()
        {
            Configure();
            PlayerScenes.Register();
            SceneManager.LoadScene(Scenes.TouchTrap);
            GameManager.ClientState = ClientStateType.Regular;
            JBMonoHelper.HelperGameObject.StartCoroutine(DynamicAbilityMetadataManager.InitData());
            EngineLoop.DeltaTime = 0.25f;
            SceneManager.LoadScene(Scenes.ArmorySprites, LoadSceneMode.Additive); // the armory's scene, which a logged-in client has loaded
            SceneManager.LoadScene(Scenes.Game, LoadSceneMode.Additive);
            EngineLoop.Frame();
            SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(Scenes.Game));
            WelrenexNetworkManager.Instance.Host();
        }

        private static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        // The server's unit selection phase shows the player the armory in its selection mode, the first army
        // unit (the soldier) shown; the player presses SELECT, the armory hides, the server spawns the soldier with its
        // equipped weapons for the player and the client counts down to the start as the soldier.
        [Fact]
        public void UnitPickedOnTheSelectionScreenSpawnsForThePlayerWithItsEquippedWeapons()
        {
            StartHostAfterTheClientStart();
            RunUntil(() => ArmoryUiManager.instance.IsVisible, "the unit selection screen");
            var armory = ArmoryUiManager.instance;
            Assert.False(armory.IsInArmory);
            Assert.False(armory.IsMonsterSelection);
            Assert.Equal(UnitType.Soldier, armory.CurrentDisplayedUnitType);

            Field<Button>(armory, "_bigButton").onClick.Invoke();
            RunUntil(() => HumanPlayer.Unit != null && HumanPlayer.Unit.Abilities.GetAbilityByType(AbilityType.M16) != null, "the player's armed unit");

            var unit = HumanPlayer.Unit;
            Assert.False(PlayerControllerClient.Me.UnitSelectionControllerClient.IsAutoSelect); // the player's own pick
            Assert.False(armory.IsVisible);
            Assert.Equal(UnitType.Soldier, unit.Type);
            Assert.IsType<HitscanWeapon>(unit.Abilities.GetAbilityByType(AbilityType.M16));
            Assert.Contains(unit, UnitManager.ArmyUnits);
            Assert.Same(unit, PlayerControllerClient.Me.Unit);
            Assert.Equal("STARTING GAME AS SOLDIER IN:", Field<Text>(StartingGameUIController.instance, "_gameStartingText").text);
        }

        private static Vector2 MapPosition(Component indicator) => indicator.GetComponent<RectTransform>().anchoredPosition;

        // On the client's mini-map: once the segment is up the map marks the capture point, the city's buildings
        // (the bonus building as a health building) and the defence point, and the units as they show; the marker of the
        // player's unit follows it (on the capture point it stands on the point's marker), and a fallen building leaves.
        [Fact]
        public void MiniMapMarksTheRoundsPlacesAndFollowsThePlayersUnit()
        {
            StartHost();
            RunUntil(() => PlayerControllerClient.Me != null && PlayerControllerClient.Me.UnitSelectionControllerClient.IsShowingUnitSelection, "the unit selection");
            PlayerControllerClient.Me.UnitSelectionControllerClient.SelectUnit(UnitType.Soldier, PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(UnitType.Soldier));
            RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running && PlayerControllerClient.Me.Unit != null && UnitManager.MonsterUnits.Count == 2, "the player's soldier and the monsters");
            var soldier = PlayerControllerClient.Me.Unit;
            var point = Object.FindObjectOfType<CapturePoint>();
            var markers = Object.FindObjectsOfType<MiniMapBaseIndicator>();
            var pointMarker = markers.OfType<MiniMapCapturePointIndicator>().First();
            var healthBuildingMarker = markers.Single(marker => marker.Type == MiniMapUnitType.HealthBuilding);
            Assert.Equal(4, markers.Count(marker => marker.Type == MiniMapUnitType.NormalBuilding));
            Assert.Single(markers, marker => marker.Type == MiniMapUnitType.DefensePoint);
            Assert.Contains(markers.OfType<MiniMapUnitIndicator>(), marker => marker.BaseUnit == UnitManager.MonsterUnits[0]);
            var soldierMarker = markers.OfType<MiniMapUnitIndicator>().Single(marker => marker.BaseUnit == soldier);

            soldier.transform.position = point.transform.position;
            EngineLoop.Frame();
            Assert.Equal(MapPosition(pointMarker), MapPosition(soldierMarker));

            var building = Object.FindObjectsOfType<Building>().Single(b => b.GetComponent<HealthBonus>() != null);
            DamageManager.ApplyDamage(null, UnitManager.MonsterUnits[0], building.Damageable, building.Damageable.StartingLife);
            RunUntil(() => healthBuildingMarker == null, "the fallen building's marker gone");
        }

        // A monster far out of the player's view is shown by its out-of-screen indicator, held inside the screen's edge
        // (the indicator's offset, a percentage of the screen's height).
        [Fact]
        public void OutOfScreenIndicatorHoldsAFarMonsterInsideTheScreensEdge()
        {
            StartHost();
            RunUntil(() => PlayerControllerClient.Me != null && PlayerControllerClient.Me.UnitSelectionControllerClient.IsShowingUnitSelection, "the unit selection");
            PlayerControllerClient.Me.UnitSelectionControllerClient.SelectUnit(UnitType.Soldier, PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(UnitType.Soldier));
            RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running && PlayerControllerClient.Me.Unit != null && UnitManager.MonsterUnits.Count == 2, "the player's soldier and the monsters");
            var monster = UnitManager.MonsterUnits[0];

            monster.transform.position = PlayerControllerClient.Me.Unit.transform.position + new Vector3(300f, 0f, 0f);
            EngineLoop.RunFrames(2);

            var indicator = Object.FindObjectsOfType<Assets.Scripts.UI.OutOfScreenIndicator>().Single(i => i.TargetMonster == monster);
            Assert.InRange(indicator.transform.position.x, 0f, Screen.width);
            Assert.InRange(indicator.transform.position.y, 0f, Screen.height);
        }
    }
}
