using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.Data
{
  // How hard the camera shakes when the object it sits on plays (an effect, a dying monster, a destroyed barricade).
  public class CameraShakeData : MonoBehaviour
  {
    [SerializeField, Tooltip("The shake intensity at the source")]
    private float _intensity = 0.08f;

    [SerializeField, Tooltip("Beyond this distance from the local player's unit there is no shake")]
    private float _maxDistance = 50f;

    [SerializeField, Tooltip("The intensity lost every frame")]
    private float _decay = 0.008f;

    public void Shake(Transform source = null)
    {
      if (CameraShake.instance == null)
      {
        return;
      }

      CameraShake.instance.ShakeByDistance(source != null ? source : transform, _intensity, _maxDistance, _decay);
    }

    // Shakes by the object's CameraShakeData, if it has one.
    public static void TryShake(GameObject target, Transform source = null)
    {
      if (target == null)
      {
        return;
      }

      var cameraShakeData = target.GetComponent<CameraShakeData>();
      if (cameraShakeData != null)
      {
        cameraShakeData.Shake(source);
      }
    }
  }
}
