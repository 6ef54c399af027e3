using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.UnitSpawn;
using Assets.Scripts.Units;
using StateMachine.Base;
using UnityEngine;
using Xunit;

namespace Cobra.Tests
{
    // A -t Host round: the segment's spawn points place each side's units (SegmentUnitSpawnManager).
    public class HostRoundTests : LaunchTest
    {
        // With the game's spawn locks the army bot's soldier is shielded after its spawn delay, a state change
        // the server sends to the host's client, which observes that unit; the shield ends and the round goes on to its end.
        // The restart destroys the units without an exception from the round's objectives.
        [Fact]
        public void ArmyBotsSpawnShieldReachesTheHostsClientAndTheRoundGoesOnToItsEnd()
        {
            var objectiveErrors = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (message, stack, type) => { if (message.Contains("Exception") && message.Contains("Objective")) objectiveErrors.Add(message); };
            SpawnLocks = true;
            StartHost();
            var soldier = PlayAs(UnitType.Soldier);
            RunUntil(() => UnitManager.ArmyUnits.Count == 2, "the army bot's unit");
            var bot = UnitManager.ArmyUnits.Single(unit => unit != soldier);

            RunUntil(() => bot.StatesHandler.GetActiveUnitStatesCount(UnitStateType.Shielded) == 1, "the bot's spawn shield");
            RunUntil(() => bot.StatesHandler.GetActiveUnitStatesCount(UnitStateType.Shielded) == 0, "the shield's end");
            RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.RoundOver, "the round over");
            RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running, "the next round");
            Assert.Empty(objectiveErrors);
        }

        [Fact]
        public void UnitsSpawnAtTheirSidesSpawnPointOfTheSegment()
        {
            StartHost();
            var soldier = PlayAs(UnitType.Soldier);
            RunUntil(() => UnitManager.MonsterUnits.Count == 2, "the monsters");

            var points = Object.FindObjectsOfType<UnitSpawnPoint>();
            var army = points.Single(point => point.UnitMetaType == UnitMetaType.Army).Center;
            var monsters = points.Single(point => point.UnitMetaType == UnitMetaType.Monster).Center;
            Assert.Equal(new Vector2(army.x, army.z), new Vector2(soldier.transform.position.x, soldier.transform.position.z));
            Assert.All(UnitManager.MonsterUnits, monster => Assert.True(Vector3.Distance(monster.transform.position, monsters) < Vector3.Distance(monster.transform.position, army)));
        }
    }
}
