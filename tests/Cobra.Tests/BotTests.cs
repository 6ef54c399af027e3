using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Cobra.Tests
{
    // A bot's unit runs the behaviour tree that BotController loads for its unit type
    // (Resources/Behaviors/<UnitType>.json, its tasks the game's own), in a round hosted as `-t Host` hosts it.
    public class BotTests : LaunchTest
    {
        // A hosted round running with its bots: the soldier bot and a monster at the given places, the other units away.
        // With a monster type, the round's first monster bot picks it (the type MonsterSpawnManager leaves it to pick).
        private (BaseUnit soldier, BaseUnit monster) SoldierBotFacingMonster(Vector3 soldierAt, Vector3 monsterAt, UnitType? monsterType = null)
        {
            StartHost();
            if (monsterType != null)
            {
                RunUntil(() => MonsterSpawnManager.Instance.AllMonsterPlayerControllersServer.Count == 2, "the round's monster players");
                foreach (var player in MonsterSpawnManager.Instance.AllMonsterPlayerControllersServer)
                    player.UnitSelectionControllerServer.SetAutoSelectMonsterType(monsterType.Value);
            }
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
        // input (InputAction): it turns to the monster, walks toward it and its shots take the monster's life, 8 m off on
        // any side. The host's player plays the Bruiser (the monster-override option), so both army bots are soldiers,
        // each with its own copy of the soldier's tree: the other stands apart.
        [Fact]
        public void SoldierBotTurnsToTheNearestMonsterInRangeWalksTowardItAndShootsIt()
        {
            StartHost();
            RunUntil(() => PlayerControllerClient.Me != null && PlayerControllerClient.Me.OwningProxy != null, "the local player");
            PlayerControllerClient.Me.UnitSelectionControllerClient.SetMonsterOverride();
            var bruiser = PlayAs(UnitType.Bruiser);
            RunUntil(() => ServerPlayerManager.AllBotPlayers.Count(p => p.Unit is Soldier) == 2, "the two soldier bots");
            var soldier = ServerPlayerManager.AllBotPlayers.First(p => p.Unit is Soldier).Unit;
            foreach (var side in new[] { Vector3.forward, Vector3.left, Vector3.back, Vector3.right })
            {
                var life = bruiser.Damageable.CurrentLife;
                var at = new Vector3(20.5f, 0f, 0.5f) + side * 8f;
                soldier.transform.position = new Vector3(20.5f, 0f, 0.5f);
                var distance = HeldMonsterDistance(soldier, bruiser, at, 2f);

                var heading = Quaternion.LookRotation(at - soldier.transform.position).eulerAngles.y;
                Assert.InRange(Mathf.DeltaAngle(soldier.transform.eulerAngles.y, heading), -3f, 3f);
                Assert.True(distance < 7.8f, $"the soldier {distance} m from the monster");
                RunUntil(() => HeldMonsterDistance(soldier, bruiser, at, 0.25f) > 0f && bruiser.Damageable.CurrentLife < life, "the bot's shot hitting the monster");
            }
        }

        // The soldier bot's tree walks it to its post at the round's defence point (GoToDefensePoint, the point
        // NetworkedBuildingManager registers): along its A* path to the spot 15 units off the point on its own side,
        // where it stops, while its other branch shoots any monster that comes in range.
        [Fact]
        public void SoldierBotWalksToItsPostAtTheDefencePointAndStopsThere()
        {
            var (soldier, _) = SoldierBotFacingMonster(Vector3.zero, new Vector3(100f, 0f, -100f));
            var point = NetworkedBuildingManager.Instance.DefensePoints.Single().transform.position;
            soldier.transform.position = point + new Vector3(-17f, 0f, 0f);

            RunUntil(() => Vector3.Distance(soldier.transform.position, point) < 16f, "the soldier near its post");
            RunUntil(() =>
            {
                var before = soldier.transform.position;
                EngineLoop.Frame();
                return soldier.transform.position == before;
            }, "the soldier standing");
            var post = soldier.transform.position;
            EngineLoop.RunFrames(10);

            Assert.Equal(15f, Vector3.Distance(post, point), 0);
            Assert.Equal(point.z, post.z, 1);
            Assert.Equal(post, soldier.transform.position);
        }

        // A monster bot's tree finds the army units (ArmyDetectorAction) and walks to the nearest along the A* path its
        // Seeker finds over the round's grid graph (GoToNearestEnemy, the graph from InfluenceMapManager): step by step
        // between the grid's neighbouring nodes, so it first heads straight north instead of at the soldier.
        [Fact]
        public void MonsterBotWalksTowardTheNearestArmyUnitAlongItsGridPath()
        {
            var (soldier, monster) = SoldierBotFacingMonster(new Vector3(20.5f, 0f, 10.5f), new Vector3(5.5f, 0f, -9.5f));
            var distance = Vector3.Distance(soldier.transform.position, monster.transform.position);

            RunUntil(() =>
            {
                soldier.transform.position = new Vector3(20.5f, 0f, 10.5f); // held where it stands, off its way to its post
                return Vector3.Distance(soldier.transform.position, monster.transform.position) < distance - 0.2f;
            }, "the monster on its way");

            Assert.Equal(5.5f, monster.transform.position.x, 3);
            Assert.True(monster.transform.position.z > -9.3f);
        }

        // On the monster side: the monster bot's influence map (InfluenceMapDirectives, scanned by the round's
        // InfluenceMapManager) peaks at the open capture point (its CapturePointPosition mask). With that peak in range
        // (IsHighestInfluenceInRange) the tree leaves the army units be and walks it there (GoToHighestInfluenceAction),
        // and once it is in the point (IsInCapturePoint) it stands there until the point is captured.
        [Fact]
        public void MonsterBotWalksIntoTheCapturePointNearItAndStandsThereUntilItIsCaptured()
        {
            var (_, monster) = SoldierBotFacingMonster(new Vector3(100f, 0f, -100f), Vector3.zero);
            var point = Object.FindObjectOfType<CapturePoint>();
            monster.transform.position = point.transform.position + new Vector3(-2f, 0f, -1f);

            RunUntil(() => point.IsMonsterInPoint(monster), "the monster in the capture point");
            var standing = monster.transform.position;
            RunUntil(() => point.IsCaptured, "the captured point");

            Assert.True(Vector3.Distance(standing, monster.transform.position) < 0.05f);
        }

        // On the monster side: the monster bot's tree finds the army units (ArmyDetectorAction), and with one
        // there (AreThereEnemiesConditional) in its first ability's reach (IsEnemyInRange) uses that ability on it
        // (FireAction, through InputAction): the swipe or bite hits the soldier beside it.
        [Fact]
        public void MonsterBotAttacksTheArmyUnitInItsReach()
        {
            var (soldier, _) = SoldierBotFacingMonster(new Vector3(100f, 0f, -100f), Vector3.zero);
            var monster = UnitManager.MonsterUnits.First(unit => unit.Type != UnitType.Mechazoid); // a monster with its ability prefabs
            monster.transform.position = new Vector3(20.5f, 0f, 0.5f);
            soldier.transform.position = new Vector3(22f, 0f, 0.5f);
            var life = soldier.Damageable.CurrentLife;

            RunUntil(() => !monster.Abilities.GetAbilityByIndex(0).Cooldown.IsReady, "the monster's attack");
            RunUntil(() => soldier.Damageable.CurrentLife < life, "the attack's hit on the soldier");
        }

        // In a block with no defence point to guard (GoToDefensePoint finds no path), the soldier bot's tree
        // wanders (SoldierWanderAction): it keeps walking, its heading drifting a little each step.
        [Fact]
        public void SoldierBotWandersWhereThereIsNoDefencePointToGuard()
        {
            StartHost();
            RunUntil(() => NetworkedBuildingManager.Instance != null && NetworkedBuildingManager.Instance.DefensePoints.Count == 1, "the block's defence point");
            NetworkServer.Destroy(NetworkedBuildingManager.Instance.DefensePoints[0].gameObject);
            RunUntil(() => ServerPlayerManager.AllBotPlayers.Any(p => p.Unit != null && p.Unit.Type == UnitType.Soldier), "the soldier bot's unit");
            var soldier = ServerPlayerManager.AllBotPlayers.Select(p => p.Unit).First(u => u != null && u.Type == UnitType.Soldier);
            EngineLoop.RunFrames(4);

            var headings = new System.Collections.Generic.List<float>();
            for (var step = 0; step < 6; step++)
            {
                var before = soldier.transform.position;
                EngineLoop.RunFrames(4);
                var delta = soldier.transform.position - before;
                Assert.True(delta.magnitude > 0.05f, "the soldier standing");
                headings.Add((float)(System.Math.Atan2(delta.x, delta.z) * 180 / System.Math.PI));
            }

            Assert.True(headings.Max() - headings.Min() > 1f);
        }

        // The soldier bot beside the free Humvee the host's player drives (its mount detector finds the seat,
        // CanMount) mounts it (MountAction through its controller's mountable unit controls): it becomes the Humvee's
        // gunner and runs the gunner's tree: it fires the seat's laser at the monster ahead (IsEnemyInRange, FireAction),
        // and leaves the seat once the gunner's life falls below its escape share (IsLifeBelowConditional,
        // UnmountAction): the bot is a soldier again, with its equipment.
        [Fact]
        public void SoldierBotMountsTheFreeHumveeBesideItAndLeavesItWhenHurt()
        {
            StartHost();
            var humvee = (Humvee)PlayAs(UnitType.Humvee);
            var bot = ServerPlayerManager.AllBotPlayers.First(p => p.Unit != null && p.Unit.Type == UnitType.Soldier);
            bot.Unit.transform.position = humvee.transform.position + Vector3.right * 1.5f;

            RunUntil(() => bot.Unit is HumveeGunner, "the bot in the Humvee's seat");
            var gunner = (HumveeGunner)bot.Unit;
            Assert.Same(humvee, gunner.AttachedHumvee);
            Assert.Same(gunner, humvee.NetworkedMountableUnit.AttachedGunner);
            var monster = UnitManager.MonsterUnits[0];
            var life = monster.Damageable.CurrentLife;
            RunUntil(() =>
            {
                foreach (var other in UnitManager.AllUnits.Where(unit => unit != humvee && unit != gunner && unit != monster))
                    other.transform.position = new Vector3(100f, 0f, -100f);
                monster.transform.position = humvee.transform.position + humvee.transform.forward * 6f;
                return monster.Damageable.CurrentLife < life;
            }, "the gunner bot's shot hitting the monster ahead");

            gunner.Damageable.DamageRelative(0.75f);
            RunUntil(() => bot.Unit is Soldier && bot.Unit.Abilities.Abilities.Any(ability => ability.Type == AbilityType.M16), "the bot out of the seat, armed");
        }

        // For an army bot other than the soldier: with GameDirector's bots randomized (its scene field) and seven
        // bots, each army bot picks the type fewest players play (BotSelectionController), so the round holds one bot of
        // each supported type, each running its unit's tree. The helicopter bot 7 m from a monster finds it
        // (MonsterDetectorAction, HelicopterFireAction), turns to it and fires its minigun at it (FireAction, InputAction).
        [Fact]
        public void RandomizedBotsPlayEveryBotTypeAndTheHelicopterBotShootsTheMonsterBesideIt()
        {
            var armyBots = RandomizedArmyBots();
            Assert.Equal(new[] { UnitType.Artillery, UnitType.Helicopter, UnitType.JetFighter, UnitType.Mech, UnitType.Soldier },
                armyBots.Select(u => u.Type).OrderBy(type => type.ToString()));

            var helicopter = armyBots.Single(u => u.Type == UnitType.Helicopter);
            RunUntilTheBotHitsTheMonsterAhead(helicopter, 7f, "the helicopter's shot hitting the monster");
            Assert.Equal(90f, helicopter.transform.eulerAngles.y, 0);
        }

        // The helicopter bot closes in on the monster only down to its GoToNearestEnemy's MinDistance (8 m): from 10 m it
        // stops near 8 m, turned to the monster, and its minigun takes the monster's life; from 6 m it doesn't close in.
        [Fact]
        public void HelicopterBotHoldsItsDistanceFromTheMonsterItShoots()
        {
            var helicopter = RandomizedArmyBots().Single(u => u.Type == UnitType.Helicopter);
            var monster = UnitManager.MonsterUnits[0];
            foreach (var start in new[] { 10f, 6f })
            {
                var life = monster.Damageable.CurrentLife;
                helicopter.transform.position = new Vector3(20.5f, 0f, 0.5f);
                var distance = HeldMonsterDistance(helicopter, monster, new Vector3(20.5f + start, 0f, 0.5f), 3f);
                if (start > 8f)
                {
                    Assert.InRange(distance, 7f, 9f);
                    Assert.True(monster.Damageable.CurrentLife < life, "the helicopter's shots hitting the monster");
                }
                else
                    Assert.True(distance > 5.5f, $"the helicopter closing in to {distance} m");
            }
        }

        // Holds the monster where given and every other unit but the bot far off for the seconds given; the bot's distance
        // from the monster then.
        private static float HeldMonsterDistance(BaseUnit bot, BaseUnit monster, Vector3 at, float seconds)
        {
            for (var end = Time.time + seconds; Time.time < end;)
            {
                foreach (var other in UnitManager.AllUnits.Where(unit => unit != bot && unit != monster)) // monsters apart from the army
                    other.transform.position = other.Type.IsMonsterUnitType() ? new Vector3(-100f, 0f, 100f) : new Vector3(100f, 0f, -100f);
                monster.transform.position = at;
                EngineLoop.Frame();
            }

            return Vector3.Distance(bot.transform.position, at);
        }

        // The jet fighter bot turns to the monster (RotateTowardsEnemy) until it faces it to the game's 0.001 degrees, and
        // only then fires its rocket (FireAction): facing 20 degrees north of the monster 10 m west of it, it turns to it
        // and hits it within 4 s.
        [Fact]
        public void JetFighterBotTurnsToTheMonsterWestOfItAndShootsIt()
        {
            var jet = RandomizedArmyBots().Single(u => u.Type == UnitType.JetFighter);
            var monster = UnitManager.MonsterUnits[0];
            var life = monster.Damageable.CurrentLife;
            jet.transform.position = new Vector3(20.5f, 0f, 0.5f);
            jet.transform.rotation = Quaternion.Euler(0f, 290f, 0f);
            HeldMonsterDistance(jet, monster, new Vector3(10.5f, 0f, 0.5f), 4f);
            Assert.True(monster.Damageable.CurrentLife < life, "the jet fighter's rocket hitting the monster");
        }

        // For the artillery bot: an artillery is always in artillery mode (BaseUnitArtilleryController.SetArtilleryMode),
        // so its stick moves its cannon's crosshair and not the unit. Its tree leads the nearest monster along the
        // monster's path (PredictTarget), walks the crosshair there (GoToTargetSimple) and fires once the crosshair is in
        // the shell's blast reach of it (CanFireConditional): a shell lands on the monster 14 m away.
        [Fact]
        public void ArtilleryBotWalksItsCrosshairOntoTheMonsterAndItsShellLandsOnIt()
        {
            var artillery = RandomizedArmyBots().Single(u => u.Type == UnitType.Artillery);

            RunUntilTheBotHitsTheMonsterAhead(artillery, 14f, "the artillery's shell landing on the monster");
            Assert.True(Vector3.Distance(artillery.ArtilleryController.Crosshair.transform.position, UnitManager.MonsterUnits[0].transform.position) < 1f);
        }

        // Holds the army bot and the round's first monster the distance given east of it, every other unit far off, until
        // the bot's fire takes the monster's life.
        private static void RunUntilTheBotHitsTheMonsterAhead(BaseUnit bot, float distance, string what)
        {
            var monster = UnitManager.MonsterUnits[0];
            var life = monster.Damageable.CurrentLife;
            RunUntil(() =>
            {
                foreach (var other in UnitManager.AllUnits.Where(unit => unit != bot && unit != monster))
                    other.transform.position = new Vector3(100f, 0f, -100f);
                bot.transform.position = new Vector3(20.5f, 0f, 0.5f);
                monster.transform.position = new Vector3(20.5f + distance, 0f, 0.5f);
                return monster.Damageable.CurrentLife < life && monster.Damageable.IsAlive; // not the round's end destroying it
            }, what);
        }

        // A host round with GameDirector's bots randomized (its scene field) and seven bots: its army bots once each runs
        // its tree.
        private List<BaseUnit> RandomizedArmyBots()
        {
            LoadGameScene();
            SetField(GameDirector.Instance, "_randomizeBots", true);
            SetField(GameDirector.Instance, "_botAmount", 8);
            WelrenexNetworkManager.Instance.Host();
            RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running && UnitManager.MonsterUnits.Count == 2
                && ServerPlayerManager.AllBotPlayers.Count(p => p.Unit != null) == 7, "the bots' units in the running round");
            var armyBots = ServerPlayerManager.AllBotPlayers.Select(p => p.Unit).Where(u => !u.Type.IsMonsterUnitType()).ToList();
            RunUntil(() => armyBots.All(u => u.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>() != null), "each army bot's tree");
            return armyBots;
        }

        // For a monster bot: a crawler bot whose life fell below its escape share (IsLifeBelowConditional) uses
        // its burrow (SimpleFireAction on its second ability) rather than biting the soldier in its reach, and bites
        // nothing while it is burrowed (IsBurrowedConditional).
        [Fact]
        public void HurtCrawlerBotBurrowsInsteadOfBitingTheSoldierInItsReach()
        {
            var (soldier, _) = SoldierBotFacingMonster(new Vector3(100f, 0f, -100f), Vector3.zero, UnitType.Crawler);
            var crawler = (BaseMonster)UnitManager.MonsterUnits.Single(unit => unit.Type == UnitType.Crawler);
            crawler.transform.position = new Vector3(20.5f, 0f, 0.5f);
            soldier.transform.position = new Vector3(22f, 0f, 0.5f);
            crawler.Damageable.DamageRelative(0.75f);

            RunUntil(() => crawler.IsBurrowed, "the hurt crawler burrowed");
            EngineLoop.RunFrames(4);

            Assert.True(crawler.IsBurrowed);
            Assert.True(crawler.Abilities.GetAbilityByIndex(0).Cooldown.IsReady);
        }
    }
}
