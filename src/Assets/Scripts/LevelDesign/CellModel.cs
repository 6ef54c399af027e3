using System;
using Assets.Scripts.Interfaces;
using UnityEngine;

/// <summary>
/// A merely model to represent how a cell prefab should be constructed
/// </summary>
public class CellModel : Assets.Scripts.LevelDesign.BaseElementModel, IResource<CellType>
{
    [Tooltip("The cell type of this model")]
    [SerializeField]
    private CellType _type;
    
    /// <summary>
    /// Read-only outside the inspector; lets the prefab be looked up by its CellType through
    /// IResource.
    /// </summary>
    public CellType Type
    {
        get { return _type; }
    }
}
