using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using BehaviorDesigner.Runtime;
using UnityEngine;
using Xunit;

namespace Cobra.Tests
{
    // On the monster side: a host round where the human plays a monster (the monster-override
    // option the armory sends before the round), its abilities fired through the unit's input on the server's army
    // units. Input ticks are 0.02 s; frames are a quarter second.
    public class MonsterTests : LaunchTest
    {
        private static GameStateType State => CobraStateMachine.Instance.GameState;

        private BaseUnit _monster;

        // The player asks to be a monster and picks the given one with its equipped abilities; the round runs. The monster
        // stands at the origin facing +z, every other unit far away.
        private void PlayTheMonster(UnitType type)
        {
            StartHost();
            RunUntil(() => PlayerControllerClient.Me != null && PlayerControllerClient.Me.OwningProxy != null, "the local player");
            PlayerControllerClient.Me.UnitSelectionControllerClient.SetMonsterOverride();
            RunUntil(() => State == GameStateType.UnitSelection && PlayerControllerClient.Me.UnitSelectionControllerClient.IsShowingUnitSelection, "the unit selection");
            Assert.True(PlayerControllerClient.Me.UnitSelectionControllerClient.IsMonsterSelection);
            PlayerControllerClient.Me.UnitSelectionControllerClient.SelectUnit(type, PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(type));
            RunUntil(() => State == GameStateType.Running && PlayerControllerClient.Me.Unit != null && PlayerControllerClient.Me.Unit.Abilities.AreAbilitiesSynced()
                && ArmyUnits.Length == 2, "the monster and the soldiers in the running round");
            EngineLoop.RunFrames(2);
            _monster = PlayerControllerClient.Me.Unit;
            Assert.Equal(type, _monster.Type);
            foreach (var other in UnitManager.AllUnits.Where(unit => unit != _monster)) // the monster bot away from the soldiers
                other.transform.position = other.Type.IsMonsterUnitType() ? new Vector3(-100f, 0f, 100f) : new Vector3(100f, 0f, -100f);
            _monster.transform.position = Vector3.zero;
            _monster.transform.rotation = Quaternion.identity;
        }

        private static PlayerInputCommandInput Fire(int slot) =>
            new PlayerInputCommandInput(short.MaxValue, short.MaxValue) { IsFire1 = slot == 0, IsFire2 = slot == 1, IsFire3 = slot == 2 };

        private static void Tick(BaseUnit unit, int ticks)
        {
            for (var tick = 0; tick < ticks; tick++)
                unit.HandleInput(new PlayerInputCommandInput(short.MaxValue, short.MaxValue), true);
        }

        private static BaseUnit[] ArmyUnits => UnitManager.AllUnits.Where(unit => unit.Type.IsArmyUnitType()).ToArray();

        // MonsterSwipeAbility: the bruiser's swipe lands after its hit delay on the soldier in front of it and knocks it back;
        // the soldier behind it is not hit.
        [Fact]
        public void SwipeHitsAndKnocksBackTheSoldierInFrontOfTheBruiser()
        {
            PlayTheMonster(UnitType.Bruiser);
            var front = ArmyUnits[0];
            var behind = ArmyUnits[1];
            front.transform.position = new Vector3(0f, 0f, 2f);
            behind.transform.position = new Vector3(0f, 0f, -2f);
            var life = front.Damageable.CurrentLife;

            _monster.HandleInput(Fire(0), true);
            Assert.Equal(life, front.Damageable.CurrentLife);
            Tick(_monster, 20);

            Assert.True(front.Damageable.CurrentLife < life);
            EngineLoop.RunFrames(2);
            Assert.True(front.transform.position.z > 2.5f); // knocked back (a bot soldier walks a quarter metre a frame)
            Assert.Equal(1f, behind.Damageable.LifeRatio);
        }

        // UnitSpawnController: the monster spawned for its player (with the game's spawn locks) can neither walk nor use its
        // abilities until its input lock (9.5 s) ends; then it can.
        [Fact]
        public void SpawnedMonsterCannotMoveOrUseAbilitiesUntilItsInputLockEnds()
        {
            SpawnLocks = true;
            PlayTheMonster(UnitType.Bruiser);
            var swipe = _monster.Abilities.GetAbilityByIndex(0);
            var walk = new PlayerInputCommandInput(0, short.MaxValue);

            _monster.HandleInput(walk, true);
            _monster.HandleInput(Fire(0), true);
            Assert.Equal(Vector3.zero, _monster.transform.position);
            Assert.True(swipe.Cooldown.IsReady);

            EngineLoop.RunFrames(40); // 10 s
            _monster.HandleInput(walk, true);
            _monster.HandleInput(Fire(0), true);
            Assert.True(_monster.transform.position.z > 0f);
            Assert.False(swipe.Cooldown.IsReady);
        }

        // MonsterSmashAbility: after its wind-up the bruiser's smash blows up the ground in a line of blasts ahead of it, each
        // weaker than the one before: the soldier at the first blast loses the whole damage, the one at the second a fifth less.
        [Fact]
        public void SmashBlastsTheSoldiersAheadInALineOfWeakeningBlasts()
        {
            PlayTheMonster(UnitType.Bruiser);
            var near = ArmyUnits[0];
            var far = ArmyUnits[1];
            near.transform.position = new Vector3(0f, 0f, 3f);
            far.transform.position = new Vector3(0f, 0f, 9.5f);

            Random.InitState(7); // the hits' rolls fixed (a monster's hit is up to a tenth stronger, rarely double)
            try
            {
                _monster.HandleInput(Fire(2), true);
                EngineLoop.RunFrames(3); // 0.75 s
                Assert.Equal(1f, near.Damageable.LifeRatio);

                EngineLoop.RunFrames(4);
                Assert.InRange(1f - near.Damageable.LifeRatio, 0.5f, 0.55f);
                Assert.InRange(1f - far.Damageable.LifeRatio, 0.4f, 0.44f);
            }
            finally
            {
                Random.InitState(System.Environment.TickCount);
            }
        }

        // MonsterPassiveSpawnBugMinionAbility → BugMinion: the crawler hatches a bug minion at its side every few
        // seconds; the minion's tree (BugMinionFollowParentAction) keeps it near its parent: when the crawler moves away
        // it picks a spot beside the crawler (within its leash) and walks there; left far behind, it jumps back to it.
        [Fact]
        public void CrawlerHatchesBugMinionsThatFollowIt()
        {
            PlayTheMonster(UnitType.Crawler);
            RunUntil(() => Minions.Any(), "a bug minion");
            var minion = Minions.First();
            Assert.Equal(UnitType.BugMinion, minion.Type);
            Assert.Same(_monster, minion.ParentMonster);
            Assert.Contains(minion, ((BaseMonster)_monster).Minions);
            Assert.True(minion.Abilities.AreAbilitiesSynced());

            _monster.transform.position = new Vector3(12f, 0f, 0f);
            minion.transform.position = Vector3.zero;
            EngineLoop.RunFrames(8);
            var target = (Vector3)minion.GetComponent<BehaviorTree>().GetVariable("Target").GetValue();
            Assert.InRange(Vector3.Distance(target, _monster.transform.position), 0f, 4f);
            Assert.True(minion.transform.position.x > 0.1f); // walking there

            minion.transform.position = new Vector3(-40f, 0f, 0f);
            EngineLoop.RunFrames(1);
            Assert.True(Vector3.Distance(minion.transform.position, _monster.transform.position) < 5f);
        }

        // MonsterBurrowAbility: the crawler goes underground (out of the army's reach: its own layer) with its minions; after
        // its time it shows where it will come up, then bursts out, hurting the soldiers around, its minions beside it.
        [Fact]
        public void CrawlerBurrowsWithItsMinionsAndBurstsOutHurtingTheSoldiersAround()
        {
            PlayTheMonster(UnitType.Crawler);
            RunUntil(() => Minions.Any(), "a bug minion");
            var minion = Minions.First();
            var soldier = ArmyUnits[0];
            soldier.transform.position = new Vector3(0f, 0f, 3f);
            var crawler = (BaseMonster)_monster;

            _monster.HandleInput(Fire(1), true);
            Assert.True(crawler.IsBurrowed);
            Assert.Equal(23, _monster.gameObject.layer);
            Assert.Equal(23, minion.gameObject.layer);

            Tick(_monster, 4 * 50); // in for 1 s, under for 3 s
            Assert.True(crawler.IsBurrowed);
            minion.transform.position = new Vector3(20f, 0f, 0f);
            var life = soldier.Damageable.CurrentLife;
            Random.InitState(7); // the hit's roll fixed, as in the smash
            EngineLoop.RunFrames(5); // the 1 s tell, then out
            Random.InitState(System.Environment.TickCount);
            Assert.False(crawler.IsBurrowed);
            Assert.Equal(8, _monster.gameObject.layer);
            Assert.InRange(life - soldier.Damageable.CurrentLife, 10f, 11f); // the exit damage (Burrow.json), once on the host
            Assert.Equal(_monster.transform.position, minion.transform.position);
            Assert.Equal(24, minion.gameObject.layer);
        }

        // The bug minion's tree finds the army units (ArmyDetectorAction) and, with one within its reach (CanFireConditional),
        // fires its swipe at it (SimpleFireAction → InputAction): the soldier beside it is bitten.
        [Fact]
        public void BugMinionBitesTheSoldierBesideIt()
        {
            PlayTheMonster(UnitType.Crawler);
            RunUntil(() => Minions.Any(), "a bug minion");
            var minion = Minions.First();
            var soldier = ArmyUnits[0];
            var isFiring = minion.GetComponent<BehaviorTree>().GetVariable("IsFiring"); // read after the bite, when the soldier may have shot the minion
            RunUntil(() =>
            {
                soldier.transform.position = minion.transform.position + minion.transform.forward; // kept beside the minion following its crawler
                return soldier.Damageable.LifeRatio < 1f;
            }, "the minion's bite");
            Assert.True(((bool[])isFiring.GetValue())[0]);
        }

        private BugMinion[] Minions => UnitManager.AllUnits.OfType<BugMinion>().Where(minion => minion.ParentMonster == _monster).ToArray();
    }
}
