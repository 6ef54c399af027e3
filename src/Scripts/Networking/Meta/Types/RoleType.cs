/*
 * Unit roles. None is zero, then the general army and monster roles, then specific ones.
 */
namespace Assets.Scripts.Networking.Meta.Types
{
  public enum RoleType
  {
    None,
    GeneralArmyUnit,
    GeneralMonster,
    Soldier,
    Rpg,
    HumveeGunner,
    HumveeDriver,
    Support,
    Mech,
    Jet,
    Artilery,
    Helicopter,
    Engineer,
    MonsterBruiser,
    MonsterCrawler
  }
}
