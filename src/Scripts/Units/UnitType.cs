/*
 * Unit kinds, valued by declaration order: Bruiser is 0, Crawler is 11, the dummy units are 14 to
 * 16, and Mechazoid is 17.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Units 
{
  [Skip]
  public enum UnitType
  {
    Bruiser,
    Soldier,
    JetFighter,
    Helicopter,
    Humvee,
    HumveeGunner,
    RpgSoldier,
    Artillery,
    Engineer,
    Mech,
    GatlingTurretGunner,


    //Non IRL Units
    Crawler,
    BugMinion,
    Medic,

    //Tutorial specific
    DummyMonster,
    DummySoldier,
    DummyHelicopter,

    //Special
    Mechazoid,
    /// <summary>
    /// LootGoblin is fixed at 999, matching the chest kind of the same name.
    /// </summary>
    LootGoblin = 999,
  }
}
