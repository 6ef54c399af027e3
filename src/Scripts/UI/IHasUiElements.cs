/*
 * Something with UI elements attached: their offset and a transform for them to follow.
 */
using UnityEngine;

namespace Assets.Scripts.UI
{
  public interface IHasUiElements
  {
    Vector3 UiOffset { get; }
    Transform FollowPivotedTarget { get; }
  }

}
