using System;
using Assets.Scripts.Interfaces;
using UnityEngine;

/// <summary>
/// A merely model to represent how a city prop prefab should be constructed
/// </summary>
public class CityPropModel : Assets.Scripts.LevelDesign.BaseElementModel, IResource<CityPropType>
{
    [Tooltip("The prop type of this model")]
    [SerializeField]
    private CityPropType _type;
    
    /// <summary>
    /// Read-only outside the inspector; lets the prefab be looked up by its CityPropType through
    /// IResource.
    /// </summary>
    public CityPropType Type
    {
        get { return _type; }
    }
}
