/*
 * Deployable objects such as turrets, mines, pylons and crates, numbered 0 to 10 in declaration
 * order.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Types
{
  [Skip]
  public enum SpawnableType
  {
    ShieldGenerator,
    EnergyPylon,
    MonsterWall,
    MachineGunAutoTurret,
    MissileAutoTurret,
    LaserAutoTurret,
    Mine,
    SmokeBomb,
    PowerCrate,
    AirMine,
    ArtilleryTurret
  }
}
