/*
 * Promotional popup actions: none, DirectIap, an in-game redirect, or an external redirect.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.UI.PromotionalPopup
{
  [Skip]
  public enum PromotionalPopupType
  {
    NoAction,
    DirectIap,
    InGameRedirect,
    ExternalRedirect
  }
}
