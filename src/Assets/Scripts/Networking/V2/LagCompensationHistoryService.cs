/*
 * Holds a transform and a position given at construction. Revert writes that position back onto
 * the transform, undoing a temporary move.
 */
namespace Assets.Scripts.Networking.V2
{
  using UnityEngine;

  public class LagCompensationToken
  {

    private readonly Transform _effectedTransform;
    private readonly Vector3 _originalPosition;

    public LagCompensationToken(Transform effectedTransform, Vector3 originalPosition)
    {
      if (effectedTransform == null)
      {
        Debug.LogError("received null effected transform!");
        return;
      }
      _effectedTransform = effectedTransform;
      _originalPosition = originalPosition;
    }

    public void Revert()
    {
      _effectedTransform.position = _originalPosition;
    }

  }
}
