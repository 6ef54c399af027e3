/*
 * Component that exposes the terrain type serialized on its object in the Inspector.
 */
using UnityEngine;
using Assets.Scripts.Utils;
using Types;

public class TerrainModel : MonoBehaviour
{
    [SerializeField]
    private TerrainType _type;

    public TerrainType Type
    {
        get { return _type; }
    }
}
