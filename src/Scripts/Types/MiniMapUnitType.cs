/*
 * Minimap icon kinds covering monsters, army, players, buildings, points and markers, numbered 0
 * to 19 in declaration order.
 */
namespace Assets.Scripts.Types
{
  public enum MiniMapUnitType
  {
    Bruiser,
    Crawler,
    Army,
    Player,
    DefensePoint,
    PlayerCrosshair,
    HealthBuilding,
    Barricade,
    GatlingGun,
    SpawnArea,
    Friend,
    Squad,
    CapturePoint,
    HeroBuilding,
    LargeBuilding,
    NormalBuilding,
    Rift,
    Objective,
    LootGoblin,
    MechaZilla
  }
}
