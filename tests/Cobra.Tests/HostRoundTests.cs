using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Assets.Scripts.UnitSpawn;
using Assets.Scripts.Units;
using UnityEngine;
using Xunit;

namespace Cobra.Tests
{
    // Issue #11, a -t Host round: the segment's spawn points place each side's units (SegmentUnitSpawnManager).
    public class HostRoundTests : LaunchTest
    {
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
