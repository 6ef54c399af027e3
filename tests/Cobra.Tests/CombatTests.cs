using System.Linq;
using System.Reflection;
using Assets.Scripts.Bonus;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Serialization;
using Assets.Scripts.Spectating;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Units;
using Assets.Scripts.Units.Monster;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using StateMachine.Base;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Cobra.Tests
{
    // In a host round (frames of a quarter second): the player's soldier, the bots and the
    // round's monsters.
    public class CombatTests : LaunchTest
    {
        private PlayerControllerServer HumanPlayer => ServerPlayerManager.AllHumanPlayers.SingleOrDefault();

        // The host's round running with the player's soldier (picked with its equipped items) and the monsters.
        private void RunningRoundWithTheSoldier()
        {
            StartHost();
            RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.UnitSelection
                           && PlayerControllerClient.Me.UnitSelectionControllerClient.IsShowingUnitSelection, "the unit selection");
            PlayerControllerClient.Me.UnitSelectionControllerClient.SelectUnit(UnitType.Soldier,
                PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(UnitType.Soldier));
            RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running && HumanPlayer.Unit != null
                           && UnitManager.MonsterUnits.Count == 2, "the soldier and the monsters in the running round");
            EngineLoop.RunFrames(2); // the abilities start
        }

        // The running round of a player who has not met a loot goblin for days, with the goblin that comes for the player.
        private LootGoblin RunningRoundWithALootGoblin()
        {
            MetaServer.AddPlayer(SystemInfo.deviceUniqueIdentifier, "Hunter");
            MetaServer.SetLastLootGoblin(SystemInfo.deviceUniqueIdentifier, System.DateTime.UtcNow.AddDays(-5));
            RunningRoundWithTheSoldier();
            RunUntil(() => UnitManager.MinionUnits.Any(unit => unit.Type == UnitType.LootGoblin), "the loot goblin");
            return (LootGoblin)UnitManager.MinionUnits.First(unit => unit.Type == UnitType.LootGoblin);
        }

        // Puts the unit at the place given and every other unit of the round far off.
        private static void Isolate(BaseUnit unit, Vector3 at, params BaseUnit[] keep)
        {
            unit.transform.position = at;
            foreach (var other in UnitManager.AllUnits.Where(other => other != unit && !keep.Contains(other)))
                other.transform.position = new Vector3(100f, 0f, -100f);
        }

        // On the server: a soldier bot's grenade button starts listening for a tap, and its tap on a monster
        // throws the grenade there; the server spawns it, it flies to the tapped place and explodes, damaging the monster
        // but not the player's soldier beside it (the grenade's damage layers are the monsters').
        [Fact]
        public void GrenadeTappedOnAMonsterIsThrownThereAndDamagesIt()
        {
            RunningRoundWithTheSoldier();
            var soldier = ServerPlayerManager.AllBotPlayers.Select(bot => bot.Unit).First(unit => unit != null && unit.Type == UnitType.Soldier);
            var monster = UnitManager.MonsterUnits[0];
            var ally = HumanPlayer.Unit;
            Isolate(monster, new Vector3(0f, 0f, 6f), soldier, ally);
            soldier.transform.position = Vector3.zero;
            ally.transform.position = new Vector3(1f, 0f, 6f);
            monster.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>().DisableBehavior(); // a still target: the monster bot's tree stopped, so only the grenade hurts here
            var life = monster.Damageable.CurrentLife;

            soldier.HandleInput(new PlayerInputCommandInput(0, short.MaxValue) { IsFire2 = true }, true);
            soldier.HandleInput(new PlayerInputCommandInput(0, short.MaxValue) { DidTap = true, Target = monster.transform.position.ToVector2() }, true);
            var grenade = Object.FindObjectOfType<GrenadeProjectile>();
            Assert.True(grenade.isServer && grenade.netId.Value != 0, "the grenade is spawned on the server");
            RunUntil(() => grenade == null, "the grenade's explosion");

            Assert.True(monster.Damageable.CurrentLife < life);
            Assert.Equal(ally.Damageable.StartingLife, ally.Damageable.CurrentLife);
        }

        // The tap aim on the client: the player presses the grenade's button, then taps the ground where no unit
        // stands. The tap is a ray from the Game scene's main camera (which follows the soldier) onto the segment's
        // ground (layer 31); the grenade is thrown at that point and explodes there.
        [Fact]
        public void GrenadeTappedOnTheGroundIsThrownAtThatPoint()
        {
            RunningRoundWithTheSoldier();
            var soldier = HumanPlayer.Unit;
            Isolate(soldier, soldier.transform.position);
            EngineLoop.RunFrames(4); // the camera comes up to the soldier
            var ground = soldier.transform.position + new Vector3(2f, -1f, 5f); // the ground's top, where the units' colliders end

            Hold(1, true);
            EngineLoop.Frame();
            Hold(1, false);
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(ground));
            Input.SetMouseButton(0, true);
            GrenadeProjectile grenade = null;
            RunUntil(() => (grenade = Object.FindObjectOfType<GrenadeProjectile>()) != null, "the thrown grenade");
            Input.SetMouseButton(0, false);

            var target = (Vector3)typeof(BaseProjectile).GetField("_targetSyncVar", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grenade);
            Assert.Equal(ground.x, target.x, 1);
            Assert.Equal(ground.z, target.z, 1);
            RunUntil(() => grenade == null, "the grenade's explosion");
        }

        // The player's soldier, brought to zero health by a monster, dies; the server shows the player the
        // respawn countdown, the client spectates a monster (the dead soldier's view area on the server follows it) and,
        // when the respawn time has passed, the server takes the dead soldier away and spawns a new one with the same
        // equipment, which ends the spectating and hides the countdown.
        [Fact]
        public void PlayersSoldierKilledIsShownTheRespawnAndRespawns()
        {
            RunningRoundWithTheSoldier();
            var soldier = HumanPlayer.Unit;
            var respawnScreen = (GameObject)typeof(RespawnUI).GetField("_screen", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(Object.FindObjectOfType<RespawnUI>());

            GameObject spectated = null;
            SpectatingManager.StartSpectating += target => spectated = target;
            SpectatingManager.StopSpectating += () => spectated = null;

            DamageManager.ApplyDamage(null, UnitManager.MonsterUnits[0], soldier.Damageable, soldier.Damageable.CurrentLife);
            EngineLoop.RunFrames(1);

            Assert.False(soldier.Damageable.IsAlive);
            Assert.True(respawnScreen.activeSelf);
            RunUntil(() => spectated != null, "the spectating");
            Assert.Contains(spectated.GetComponent<BaseUnit>(), UnitManager.MonsterUnits);
            Assert.Same(spectated.transform, typeof(PlayerNetworkViewArea).GetField("_spectateTarget", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(soldier.NetworkViewArea));
            RunUntil(() => HumanPlayer.Unit != soldier && HumanPlayer.Unit != null && HumanPlayer.Unit.Abilities.AreAbilitiesSynced(), "the respawned unit");
            RunUntil(() => spectated == null && !respawnScreen.activeSelf, "the spectating's end and the countdown hidden");
            Assert.Equal(UnitType.Soldier, HumanPlayer.Unit.Type);
            Assert.True(HumanPlayer.Unit.Damageable.IsAlive);
            Assert.NotNull(HumanPlayer.Unit.Abilities.GetAbility<ActivatedTapArtilleryProjectileWeapon>(true)); // its equipped grenade again
            Assert.True(soldier == null);
        }

        // A power crate the server has spawned (as a spawn ability places it) can be picked up once its
        // opening has played, and only by the army: a monster walking into it gets nothing; the soldier walking into it
        // gets the crate's buff and the crate goes away.
        [Fact]
        public void SoldierWalkingIntoAPowerCrateGetsItsBuffAndTheCrateGoes()
        {
            RunningRoundWithTheSoldier();
            var soldier = HumanPlayer.Unit;
            var monster = UnitManager.MonsterUnits[0];
            Isolate(soldier, Vector3.zero, monster);
            monster.transform.position = new Vector3(-10f, 0f, 10f);
            var crate = GameResourceSerializationManager.InstansiateSpawnable(SpawnableType.PowerCrate);
            crate.transform.position = new Vector3(10f, 0f, 10f);
            NetworkServer.Spawn(crate.gameObject);
            EngineLoop.RunFrames(12); // the crate's opening (2.36 s)
            monster.transform.position = crate.transform.position;
            EngineLoop.RunFrames(1);
            monster.transform.position = new Vector3(-10f, 0f, 10f);
            Assert.Equal(1f, monster.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.DamageDone));

            soldier.transform.position = crate.transform.position;
            EngineLoop.RunFrames(1);

            Assert.Equal(1.5f, soldier.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.DamageDone));
            RunUntil(() => crate == null, "the picked crate's removal");
        }

        // A building of the block that carries bonuses (health and score) gives them to the unit that destroys
        // it, not before it falls: the monster that brings it down heals by the bonus's share of its life and scores.
        [Fact]
        public void MonsterDestroyingABonusBuildingGetsItsHealthAndScore()
        {
            RunningRoundWithTheSoldier();
            var building = Object.FindObjectsOfType<Building>().Single(b => b.GetComponent<HealthBonus>() != null);
            var monster = UnitManager.MonsterUnits[0];
            var other = UnitManager.MonsterUnits[1];
            monster.Damageable.DamageRelative(0.6f);
            other.Damageable.DamageRelative(0.6f);
            var score = 0f;
            monster.ScoreIncrease += (ability, amount, unit) => score += amount;

            DamageManager.ApplyDamage(null, monster, building.Damageable, building.Damageable.CurrentLife / 4); // standing even after a critical hit (twice the damage)
            Assert.Equal(0.4f, monster.Damageable.CurrentLife / monster.Damageable.StartingLife, 3);

            DamageManager.ApplyDamage(null, monster, building.Damageable, building.Damageable.StartingLife);

            Assert.False(building.Damageable.IsAlive);
            Assert.Equal(0.8f, monster.Damageable.CurrentLife / monster.Damageable.StartingLife, 3); // 0.2 of its life, twice for a building twice the default size
            Assert.Equal(20f, score, 3);
            Assert.Equal(0.4f, other.Damageable.CurrentLife / other.Damageable.StartingLife, 3);
        }

        // A player who has not met a loot goblin for days gets one in the round, near the soldier; the player is
        // told, and when the player's soldier kills it the server reports the kill to the meta server, which gives the
        // player the loot goblin's chest.
        [Fact]
        public void LootGoblinSpawnsForAPlayerLongWithoutOneAndItsKillIsReported()
        {
            var goblin = RunningRoundWithALootGoblin();
            var popup = (GameObject)typeof(GameUIManager).GetField("_lootGoblinSpawnedPopup", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(GameUIManager.instance);

            Assert.Same(HumanPlayer.OwningProxy, goblin.OwnerPlayerProxy);
            Assert.True(popup.activeSelf);
            Assert.False((bool)MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier)["HasLGChest"]);

            DamageManager.ApplyDamage(null, HumanPlayer.Unit, goblin.Damageable, 2 * goblin.Damageable.CurrentLife);
            RunUntil(() => (bool)MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier)["HasLGChest"], "the loot goblin's chest");
            Assert.Contains("v1/update_lg", MetaServer.ReceivedPaths);
        }

        // The loot goblin's tree (in its prefab) runs from the unit of the player it came for: CalculateEscapeTarget
        // sets a spot a set distance straight away from that unit and GoToSetTarget walks the goblin there by A* path.
        [Fact]
        public void LootGoblinRunsAwayFromThePlayersSoldier()
        {
            var goblin = RunningRoundWithALootGoblin();
            Isolate(goblin, new Vector3(20.5f, 0f, 0.5f), HumanPlayer.Unit);
            HumanPlayer.Unit.transform.position = new Vector3(15.5f, 0f, 0.5f);

            RunUntil(() => goblin.transform.position.x > 21.5f, "the goblin running off");
            Assert.Equal(0.5f, goblin.transform.position.z, 1);
        }
    }
}
