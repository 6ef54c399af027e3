using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;
using Xunit;

namespace Cobra.Tests
{
    // Jobs G41, G42 and G45: a bot's unit runs the behaviour tree that BotController loads for its unit type
    // (Resources/Behaviors/<UnitType>.json, its tasks the game's own), in a round hosted as `-t Host` hosts it.
    public class BotTests : LaunchTest
    {
        // A hosted round running with its bots: the soldier bot and a monster at the given places, the other units away.
        private (BaseUnit soldier, BaseUnit monster) SoldierBotFacingMonster(Vector3 soldierAt, Vector3 monsterAt)
        {
            StartHost();
            RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running && UnitManager.MonsterUnits.Count == 2, "the monsters in the running round");
            EngineLoop.RunFrames(2);
            var soldier = ServerPlayerManager.AllBotPlayers.Select(p => p.Unit).Single(u => u != null && u.Type == UnitType.Soldier);
            var monster = UnitManager.MonsterUnits[0];
            foreach (var other in UnitManager.AllUnits.Where(unit => unit != soldier && unit != monster))
                other.transform.position = new Vector3(100f, 0f, -100f);
            soldier.transform.position = soldierAt;
            monster.transform.position = monsterAt;
            return (soldier, monster);
        }

        // The soldier bot's tree finds the monsters (MonsterDetectorAction), and once the nearest is in its main weapon's
        // range (IsEnemyInRange) aims the weapon by moving at it (FireAction) and fires, feeding that to its unit as
        // input (InputAction): it turns to the monster, walks toward it and its shots take the monster's life.
        [Fact]
        public void SoldierBotTurnsToTheNearestMonsterInRangeWalksTowardItAndShootsIt()
        {
            var (soldier, monster) = SoldierBotFacingMonster(Vector3.zero, new Vector3(2.4f, 0f, 3.2f));
            var distance = Vector3.Distance(soldier.transform.position, monster.transform.position);
            var life = monster.Damageable.CurrentLife;

            EngineLoop.RunFrames(20);

            Assert.Equal(Vector3.Angle(Vector3.forward, monster.transform.position), soldier.transform.eulerAngles.y, 0);
            Assert.True(Vector3.Distance(soldier.transform.position, monster.transform.position) < distance - 0.2f);
            RunUntil(() => monster.Damageable.CurrentLife < life, "the bot's shot hitting the monster");
        }

        // A monster bot's tree finds the army units (ArmyDetectorAction) and walks to the nearest along the A* path its
        // Seeker finds over the round's grid graph (GoToNearestEnemy, the graph from InfluenceMapManager): step by step
        // between the grid's neighbouring nodes, so it first heads straight north instead of at the soldier.
        [Fact]
        public void MonsterBotWalksTowardTheNearestArmyUnitAlongItsGridPath()
        {
            var (soldier, monster) = SoldierBotFacingMonster(new Vector3(20.5f, 0f, 10.5f), new Vector3(5.5f, 0f, -9.5f));
            var distance = Vector3.Distance(soldier.transform.position, monster.transform.position);

            EngineLoop.RunFrames(20);

            Assert.Equal(5.5f, monster.transform.position.x, 3);
            Assert.True(monster.transform.position.z > -9.3f);
            Assert.True(Vector3.Distance(soldier.transform.position, monster.transform.position) < distance - 0.2f);
        }
    }
}
