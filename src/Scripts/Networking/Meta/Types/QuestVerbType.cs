/*
 * Actions a quest can count, numbered from Damage (0) to Win (6).
 */
namespace Assets.Scripts.Networking.Meta.Types
{
  public enum QuestVerbType
  {
    Damage,
    DestroyBuilding,
    DestroyPortal,
    ProtectPortal,
    Kill,
    Play,
    Win
  }
}
