using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Cobra.Tests
{
    // The soldier's abilities in a host round, each equipped in the meta server's player data and
    // fired through the unit's input (UnitAbilityManager.TryActivateAbility → BaseAbility.TryActivate), on the
    // server's monsters. Input ticks are 0.02 s; frames are a quarter second.
    public class AbilityTests : LaunchTest
    {
        private const int TicksPerSecond = 50;

        private static GameStateType State => CobraStateMachine.Instance.GameState;

        private BaseUnit _soldier;
        private BaseUnit _monster;

        // The player picks the soldier with the given abilities equipped (slots 0..2) and the round runs; the soldier
        // stands at the origin facing the first monster 3 m ahead, the other units far away.
        private void PlayTheSoldierWith(params string[] equipment)
        {
            MetaServer.StartingEquipment["Soldier"] = equipment;
            StartHost();
            RunUntil(() => State == GameStateType.UnitSelection && PlayerControllerClient.Me.UnitSelectionControllerClient.IsShowingUnitSelection, "the unit selection");
            PlayerControllerClient.Me.UnitSelectionControllerClient.SelectUnit(UnitType.Soldier, PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(UnitType.Soldier));
            RunUntil(() => State == GameStateType.Running && PlayerControllerClient.Me.Unit != null && UnitManager.MonsterUnits.Count == 2, "the soldier in the running round");
            EngineLoop.RunFrames(2);
            _soldier = PlayerControllerClient.Me.Unit;
            _monster = UnitManager.MonsterUnits[0];
            foreach (var other in UnitManager.AllUnits.Where(unit => unit != _soldier && unit != _monster))
                other.transform.position = other.Type.IsArmyUnitType() ? new Vector3(100f, 0f, -100f) : new Vector3(-100f, 0f, 100f);
            _soldier.transform.position = Vector3.zero;
            _soldier.transform.rotation = Quaternion.identity;
            _monster.transform.position = new Vector3(0f, 0f, 3f);
        }

        // The player picks the unit with the given abilities equipped and the round runs; the other units but the first
        // monster stand far away.
        private (BaseUnit unit, BaseUnit monster) PlayAgainstTheMonster(UnitType type, params string[] equipment)
        {
            MetaServer.StartingEquipment[type.ToString()] = equipment;
            StartHost();
            var unit = PlayAs(type);
            RunUntil(() => State == GameStateType.Running && UnitManager.MonsterUnits.Count == 2, "the running round");
            EngineLoop.RunFrames(2);
            var monster = UnitManager.MonsterUnits[0];
            foreach (var other in UnitManager.AllUnits.Where(other => other != unit && other != monster))
                other.transform.position = new Vector3(-100f, 0f, 100f);
            return (unit, monster);
        }

        private static PlayerInputCommandInput Still => new PlayerInputCommandInput(short.MaxValue, short.MaxValue);

        private static PlayerInputCommandInput Walk => new PlayerInputCommandInput(0, short.MaxValue);

        private static PlayerInputCommandInput Fire(int slot) =>
            new PlayerInputCommandInput(short.MaxValue, short.MaxValue) { IsFire1 = slot == 0, IsFire2 = slot == 1, IsFire3 = slot == 2 };

        private static void Tick(BaseUnit unit, int ticks)
        {
            for (var tick = 0; tick < ticks; tick++)
                unit.HandleInput(Still, true);
        }

        // How far one tick of walking takes the unit.
        private static float Step(BaseUnit unit)
        {
            var from = unit.transform.position;
            unit.HandleInput(Walk, true);
            return Vector3.Distance(from, unit.transform.position);
        }

        private float SoldierStat(TemporalStatModifierType stat) => _soldier.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(stat);

        // RocketBarrageProjectileWeapon (the helicopter's rockets, equipped on the soldier here): the ability button
        // fires a barrage of five rockets one after another, spread over its firing cone; those that
        // reach the monster ahead blow up on it.
        [Fact]
        public void RocketBarrageButtonFiresRocketsThatBlowUpOnTheMonsterAhead()
        {
            PlayTheSoldierWith("M16", "RocketBarrage", "StimPack");
            _monster.transform.position = new Vector3(0f, 0f, 6f);
            var life = _monster.Damageable.CurrentLife;

            Hold(1, true);
            EngineLoop.RunFrames(1);
            Hold(1, false);
            var rockets = new HashSet<RocketBarrageProjectile>();
            for (var frame = 0; frame < 12; frame++)
            {
                rockets.UnionWith(Object.FindObjectsOfType<RocketBarrageProjectile>());
                EngineLoop.RunFrames(1);
            }

            Assert.Equal(5, rockets.Count);
            Assert.True(_monster.Damageable.CurrentLife < life);
        }

        // On a unit of its own: the artillery picked in a host round gets its three abilities on its buttons and
        // stands in artillery mode (its crosshair shown); the cannon's button lobs a shell at the crosshair, which blows up
        // on the monster standing there.
        [Fact]
        public void ArtilleryPickedInAHostRoundLobsItsCannonShellAtTheMonsterUnderItsCrosshair()
        {
            var (artillery, monster) = PlayAgainstTheMonster(UnitType.Artillery, "Cannon", "ArtilleryTurrets", "MissileStrike");
            var crosshair = artillery.ArtilleryController.Crosshair;
            monster.transform.position = new Vector3(crosshair.transform.position.x, 0f, crosshair.transform.position.z);
            var life = monster.Damageable.CurrentLife;

            Assert.Equal(new[] { AbilityType.Cannon, AbilityType.ArtilleryTurrets, AbilityType.MissileStrike }, artillery.Abilities.Abilities.Select(ability => ability.Type));
            Assert.All(ControlManager.instance.AbilityButtons.Take(3), abilityButton => Assert.True(abilityButton.gameObject.activeSelf));
            Assert.True(artillery.ArtilleryController.IsArtilleryMode && crosshair.gameObject.activeSelf);
            Hold(0, true);
            EngineLoop.RunFrames(1);
            Hold(0, false);
            var shell = Object.FindObjectOfType<ArtilleryProjectile>();
            Assert.NotNull(shell);
            RunUntil(() => shell == null, "the shell's blast");

            Assert.True(monster.Damageable.CurrentLife < life);
        }

        // SelfBuffAbility: the stim pack raises the soldier's speed and damage for its duration, counted in input ticks.
        [Fact]
        public void StimPackBuffsTheSoldierUntilItWearsOff()
        {
            PlayTheSoldierWith("M16", "Grenade", "StimPack");

            _soldier.HandleInput(Fire(2), true);
            Assert.Equal(1.5f, SoldierStat(TemporalStatModifierType.Speed));
            Assert.Equal(1.5f, SoldierStat(TemporalStatModifierType.DamageDone));

            Tick(_soldier, 3 * TicksPerSecond - 2);
            Assert.Equal(1.5f, SoldierStat(TemporalStatModifierType.Speed));
            Tick(_soldier, 2);
            Assert.Equal(1f, SoldierStat(TemporalStatModifierType.Speed));
            Assert.Equal(1f, SoldierStat(TemporalStatModifierType.DamageDone));
        }

        // BaseAreaOfEffectAbility: the area stun stuns the monsters within its radius (a state on the unit's states
        // handler that its stun handler turns on): a stunned monster does not move; the stun ends with its time.
        [Fact]
        public void AreaStunStunsTheMonstersInRangeUntilItEnds()
        {
            PlayTheSoldierWith("M16", "AreaStun", "StimPack");
            var farMonster = UnitManager.MonsterUnits[1];
            farMonster.transform.position = new Vector3(0f, 0f, 10f);

            _soldier.HandleInput(Fire(1), true);

            Assert.True(_monster.StunStateHandler.IsStateActive);
            Assert.False(farMonster.StunStateHandler.IsStateActive);
            Assert.Equal(0f, Step(_monster));

            EngineLoop.RunFrames(9); // 2.25 s
            Tick(_monster, 1);
            Assert.False(_monster.StunStateHandler.IsStateActive);
            Assert.True(Step(_monster) > 0f);
        }

        // PersonalShieldAbility: while the soldier's shield is up it takes less than a third of the damage; the shield
        // drops after its time and the damage is whole again.
        [Fact]
        public void PersonalShieldCutsTheDamageTheSoldierTakesWhileItLasts()
        {
            PlayTheSoldierWith("M16", "Grenade", "PersonalShield");

            _soldier.HandleInput(Fire(2), true);
            Assert.True(_soldier.ShieldStateHandler.IsStateActive);
            var life = _soldier.Damageable.CurrentLife;
            DamageManager.ApplyDamage(null, _monster, _soldier.Damageable, 40f);
            var shielded = life - _soldier.Damageable.CurrentLife;
            Assert.InRange(shielded, 12f, 27f);

            EngineLoop.RunFrames(21); // 5.25 s
            Tick(_soldier, 2); // the state ends, then its damage modifier
            Assert.False(_soldier.ShieldStateHandler.IsStateActive);
            life = _soldier.Damageable.CurrentLife;
            DamageManager.ApplyDamage(null, _monster, _soldier.Damageable, 40f);
            Assert.True(life - _soldier.Damageable.CurrentLife >= 40f);
        }

        // DashAbility: after its warm-up the dash speeds the soldier up tenfold for a moment and hits the monster in its
        // path (its length is the distance the dash covers: 2 m at the soldier's 1 m/s).
        [Fact]
        public void DashSpeedsTheSoldierUpAndHitsTheMonsterInItsPath()
        {
            PlayTheSoldierWith("M16", "Grenade", "HumanoidDash");
            var walk = Step(_soldier);
            _soldier.transform.position = Vector3.zero;
            _monster.transform.position = new Vector3(0f, 0f, 1.5f);
            var life = _monster.Damageable.CurrentLife;

            _soldier.HandleInput(Fire(2), true);
            Assert.Equal(life, _monster.Damageable.CurrentLife);
            EngineLoop.RunFrames(2); // past the warm-up

            Assert.True(_monster.Damageable.CurrentLife < life);
            Assert.Equal(10f * walk, Step(_soldier), 3);
            Tick(_soldier, 10);
            Assert.Equal(walk, Step(_soldier), 3);
        }

        // SpawnAbility → AutoTurret: the soldier places a machine-gun turret where it stands; the server spawns it and it
        // shoots the monster in its range. The ability keeps at most two turrets: a third one replaces the oldest; one
        // the monsters destroy leaves the count; the server tells the player's ability button how many stand.
        [Fact]
        public void PlacedTurretShootsTheMonsterInRangeAndAtMostTwoStand()
        {
            PlayTheSoldierWith("M16", "MachineGunAutoTurret", "StimPack");
            _monster.transform.position = new Vector3(0f, 0f, 6f);
            var life = _monster.Damageable.CurrentLife;

            _soldier.HandleInput(Fire(1), true);
            var first = UnitManager.Spawnables.OfType<AutoTurret>().Single();
            Assert.True(first.isServer);
            EngineLoop.RunFrames(4);
            Assert.True(_monster.Damageable.CurrentLife < life);

            Tick(_soldier, TicksPerSecond);
            _soldier.HandleInput(Fire(1), true);
            Tick(_soldier, TicksPerSecond);
            _soldier.HandleInput(Fire(1), true);
            EngineLoop.RunFrames(1);

            Assert.Equal(2, UnitManager.Spawnables.OfType<AutoTurret>().Count());
            Assert.False(first);
            Assert.Equal("2", ControlManager.instance.AbilityButtons[1].AbilityNumberCurrent.text);
            Assert.Equal("2", ControlManager.instance.AbilityButtons[1].AbilityNumberMax.text);

            DamageManager.ApplyDamage(null, _monster, UnitManager.Spawnables.OfType<AutoTurret>().First().Damageable, 1000f);
            EngineLoop.RunFrames(1);
            Assert.Single(UnitManager.Spawnables.OfType<AutoTurret>());
            Assert.Equal("1", ControlManager.instance.AbilityButtons[1].AbilityNumberCurrent.text);
        }
    
        // SpawnAbility → Mine (a trap; the Humvee's item, equipped on the soldier here): the mine laid behind the soldier
        // lies still until a monster steps on it (its trigger), then blows up under the monster and is gone.
        [Fact]
        public void MineBlowsUpUnderTheMonsterThatStepsOnIt()
        {
            PlayTheSoldierWith("M16", "Mine", "StimPack");
            _monster.transform.position = new Vector3(0f, 0f, 8f);
            var life = _monster.Damageable.CurrentLife;

            _soldier.HandleInput(Fire(1), true);
            var mine = UnitManager.Spawnables.OfType<Mine>().Single();
            Assert.Equal(new Vector3(0f, 0f, -4f), mine.transform.position);
            EngineLoop.RunFrames(2);
            Assert.True(mine);
            Assert.Equal(life, _monster.Damageable.CurrentLife);

            _monster.transform.position = new Vector3(0f, 0f, -4f);
            EngineLoop.RunFrames(2);

            Assert.True(_monster.Damageable.CurrentLife < life);
            Assert.False(mine);
            Assert.Empty(UnitManager.Spawnables.OfType<Mine>());
        }

        // With the dual sticks: the RpgSoldier's attack stick, pushed toward the monster, turns it there and fires
        // its abilities together (MobilePlayerInputController: every fire input while the stick is held). Its
        // HighExplosiveMissile extension strengthens both launchers' own projectiles: the missile and the heavy
        // launcher's shell, lobbed at its crosshair, blow up on the monster.
        [Fact]
        public void RpgSoldiersAttackStickFiresItsMissileAndShellAtTheMonster()
        {
            var (rpgSoldier, monster) = PlayAgainstTheMonster(UnitType.RpgSoldier, "RocketMissile", "HeavyLauncher", "HighExplosiveMissile");
            rpgSoldier.transform.position = Vector3.zero;
            monster.transform.position = new Vector3(6f, 0f, 0f);
            var life = monster.Damageable.CurrentLife;
            var stick = ControlManager.instance.AttackJoystick;

            ((IBeginDragHandler)stick).OnBeginDrag(new PointerEventData(EventSystem.current) { position = (Vector2)stick.transform.position + Vector2.right });
            EngineLoop.RunFrames(1);
            var shell = Object.FindObjectOfType<ArtilleryProjectile>();
            Assert.NotNull(shell);
            RunUntil(() => shell == null, "the shell's blast");
            ((IEndDragHandler)stick).OnEndDrag(new PointerEventData(EventSystem.current));

            Assert.Equal(90f, rpgSoldier.transform.eulerAngles.y, 0);
            Assert.True(monster.Damageable.CurrentLife < life);
        }
    }
}
