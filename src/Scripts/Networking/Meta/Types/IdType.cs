/*
 * Byte-sized ID kinds; the last three names alias the first three values.
 */
namespace Assets.Scripts.Networking.Meta.Types
{
  public enum IdType : byte
  {
    UDID,
    GDID,
    FBID,
    Device = UDID,
    Twitter = GDID,
    Facebook = FBID,
  }
}
