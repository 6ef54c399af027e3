/*
 * Monster kinds: Bruiser is 0, Crawler is 1 and MechaZilla is 2.
 */
namespace Assets.Scripts.Types
{
  public enum MonsterType
  {
    Bruiser,
    Crawler,
    MechaZilla
  }
}
