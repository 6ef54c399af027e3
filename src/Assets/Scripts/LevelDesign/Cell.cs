/*
 * Component that exposes the cell type serialized on its object in the Inspector.
 */
using Assets.Scripts.Interfaces;
using UnityEngine;

public class Cell : MonoBehaviour, IResource<CellType>
{
    [SerializeField]
    private CellType _type;

    public CellType Type
    {
        get { return _type; }
    }
}
