/*
 * In-game destinations a promotional popup can send the player to, numbered 0 to 6.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.UI.PromotionalPopup
{
  [Skip]
  public enum InGameRedirectionType
  {
    SpecialOffersStore,
    GemsStore,
    CoinStore,
    Leaderboards,
    MonsterArmory,
    ArmyArmory,
    Settings
  }
}
