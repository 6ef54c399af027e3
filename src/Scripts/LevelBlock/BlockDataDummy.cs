namespace Assets.Scripts.LevelDesign
{
    using UnityEngine;

    /// <summary>
    /// Attached to a streamed in level block
    /// </summary>
    [ExecuteInEditMode]
    public class BlockDataDummy : MonoBehaviour
    {
    }
}
