namespace Assets.Scripts.Types
{
  // An army unit's ability button by its index (the tutorial switches its buttons on and off this way; see
  // AbilityUtil.GetMainAbilityIndex/GetSecondaryAbilityIndex for army units).
  public enum UnitAbilityType
  {
    Primary = 0,
    Secondary = 1
  }
}
