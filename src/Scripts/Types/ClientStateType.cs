/*
 * Client run modes: regular play, tutorial, or unit preview.
 */
namespace Assets.Scripts.Types
{
  public enum ClientStateType
  {
    Regular,
    Tutorial,
    UnitPreview
  }
}
