using Assets.Scripts.Interfaces;
using Assets.Scripts.LevelDesign;
using UnityEngine;

// Global namespace, like Building and TerrainModel: the theme's rift prefabs (ThemeResourceManager), the segment
// spawner and the minimap (which draws a blocker over each rift's collider) name it without a using.
public class Rift : MonoBehaviour, IResource<RiftType>
{
    [SerializeField]
    private RiftType _type;

    public RiftType Type
    {
        get { return _type; }
    }
}
