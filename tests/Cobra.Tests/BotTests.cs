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
    // Jobs G41 and G42: a bot's unit runs the behaviour tree that BotController loads for its unit type
    // (Resources/Behaviors/<UnitType>.json, its tasks the game's own), in a round hosted as `-t Host` hosts it.
    public class BotTests : LaunchTest
    {
        // The soldier bot's tree finds the monsters (MonsterDetectorAction), and once the nearest is in its main weapon's
        // range (IsEnemyInRange) aims the weapon by moving at it (FireAction) and fires, feeding that to its unit as
        // input (InputAction): it turns to the monster, walks toward it and its shots take the monster's life.
        [Fact]
        public void SoldierBotTurnsToTheNearestMonsterInRangeWalksTowardItAndShootsIt()
        {
            StartHost();
            RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running && UnitManager.MonsterUnits.Count == 2, "the monsters in the running round");
            EngineLoop.RunFrames(2);
            var soldier = ServerPlayerManager.AllBotPlayers.Select(p => p.Unit).Single(u => u != null && u.Type == UnitType.Soldier);
            var monster = UnitManager.MonsterUnits[0];
            foreach (var other in UnitManager.AllUnits.Where(unit => unit != soldier && unit != monster))
                other.transform.position = new Vector3(100f, 0f, -100f);
            soldier.transform.position = Vector3.zero;
            monster.transform.position = new Vector3(2.4f, 0f, 3.2f);
            var distance = Vector3.Distance(soldier.transform.position, monster.transform.position);
            var life = monster.Damageable.CurrentLife;

            EngineLoop.RunFrames(20);

            Assert.Equal(Vector3.Angle(Vector3.forward, monster.transform.position), soldier.transform.eulerAngles.y, 0);
            Assert.True(Vector3.Distance(soldier.transform.position, monster.transform.position) < distance - 0.2f);
            RunUntil(() => monster.Damageable.CurrentLife < life, "the bot's shot hitting the monster");
        }
    }
}
