/*
 * Reward sizes from None (0) up to Jackpot (5).
 */
namespace Assets.Scripts.Server.Types
{
  public enum ServerRewardType
  {
    None,
    Tiny,
    Small,
    Medium,
    Large,
    Jackpot
  }
}
