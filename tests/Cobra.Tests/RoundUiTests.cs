using System.Linq;
using System.Reflection;
using Assets.Scripts.Data;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Weapons;
using MideRel.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Cobra.Tests
{
    // Issue #11 (rounds), on the player's client in a host round: the unit selection screen (E29).
    public class RoundUiTests : LaunchTest
    {
        private PlayerControllerServer HumanPlayer => ServerPlayerManager.AllHumanPlayers.SingleOrDefault();

        // A host round (as StartHost) on a client that went through the preloader's client start: the touch trap scene it
        // loads first (the meta top bar, the sounds) stays, and the game loads the Game scene beside it.
        private void StartHostAfterTheClientStart()
        {
            Configure();
            PlayerScenes.Register();
            SceneManager.LoadScene(Scenes.TouchTrap);
            GameManager.ClientState = ClientStateType.Regular;
            DalbeNia.HelperGameObject.StartCoroutine(DynamicAbilityMetadataManager.InitData());
            EngineLoop.DeltaTime = 0.25f;
            SceneManager.LoadScene(Scenes.Game, LoadSceneMode.Additive);
            EngineLoop.Frame();
            SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(Scenes.Game));
            WelrenexNetworkManager.Instance.Host();
        }

        private static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        // Job E29: the server's unit selection phase shows the player the armory in its selection mode, the first army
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
    }
}
