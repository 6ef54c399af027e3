/*
 * Lists the four maps, valued 0 to 3 in declaration order.
 */
namespace Assets.Scripts.Managers.Sprites
{
  public enum MapType
  {
    District_13,
    Down_Town,
    Irem,
    No_Limits
  }
}
