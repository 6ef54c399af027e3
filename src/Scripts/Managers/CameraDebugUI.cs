namespace Assets.Scripts.Managers
{
    using UnityEngine;

    /// <summary>
    /// The camera's debug panel, referenced by CameraManager's debug section.
    /// </summary>
    public class CameraDebugUI : MonoBehaviour
    {
    }
}
