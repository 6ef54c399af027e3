/*
 * Byte-sized reasons for a score gain, from Damage (0) to Kill (7).
 */
namespace Assets.Scripts.Types
{
  public enum ScoreGainType : byte
  {
    Damage,
    Freeze,
    Stun,
    Boost,
    Shield,
    CapturePoint,
    Destruction,
    Kill
  }
}
