/*
 * Maps ability, unit and chest enum values and arena levels to display strings. InternalInit
 * merges the inspector lists once into a single dictionary keyed by the boxed enum value. A lookup
 * returns the baked string, or, for an unlisted value, the enum's own name passed through
 * StringUtil.InsertCharacterBeforeCaps with a space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;

/// <summary>
/// Provides the display name that should be used where an
/// in game string is required for an ability name and unit name.
/// </summary>
public class DisplayNameManager : MonoSingleton<DisplayNameManager>
{
    [SerializeField]
    private List<AbilityNameContainer> _abilityNames = null;

    [SerializeField]
    private List<UnitTypeNameContainer> _unitNames = null;

    [SerializeField]
    private List<ChestTypeNameContainer> _chestNames = null;

    [SerializeField]
    private List<string> _arenaNames = null;

    /// <summary>
    /// Filled only in InternalInit, so the name lookups depend on initialization having run. Keys
    /// of different enum types do not collide, because boxed enum equality also compares the type.
    /// </summary>
    private Dictionary<object, string> _bakedNames;

    public string GetAbilityName(AbilityType type)
    {
        return GetBakedName(type);
    }

    public string GetUnitName(UnitType type)
    {
        return GetBakedName(type);
    }

    public string GetChestName(ChestType type)
    {
        return GetBakedName(type);
    }

    /// <summary>
    /// Arena levels are 1-based, so level 1 reads index 0. Levels past the list get a generated
    /// name such as "Class 7", and levels of zero or below log an error and return an empty string.
    /// </summary>
    public string GetArenaName(int arenaLevel)
    {
        if (arenaLevel <= 0)
        {
            Debug.LogErrorFormat("Tried to get name for negative arena '{0}'.", arenaLevel);
            return string.Empty;
        }

        if (arenaLevel > _arenaNames.Count)
        {
            return GetDefaultArenaName(arenaLevel);
        }
        
        return _arenaNames[arenaLevel - 1];
    }

    private string GetDefaultArenaName(int arenaLevel)
    {
        return "Class " + arenaLevel;
    }

    private string GetBakedName(object key)
    {
        if (_bakedNames.TryGetValue(key, out var name))
        {
            return name;
        }

        return StringUtil.InsertCharacterBeforeCaps(key.ToString(), " ");
    }

    protected override void InternalInit()
    {
        _bakedNames = new Dictionary<object, string>();
        BakeList<AbilityNameContainer, AbilityType>(_bakedNames, _abilityNames);
        BakeList<UnitTypeNameContainer, UnitType>(_bakedNames, _unitNames);
        BakeList<ChestTypeNameContainer, ChestType>(_bakedNames, _chestNames);
    }

    /// <summary>
    /// Dictionary.Add throws if the same enum value appears twice in a list, so each value may be
    /// listed only once.
    /// </summary>
    private static void BakeList<T, J>(Dictionary<object, string> bakedDictionary, List<T> list) where T : INameContainer<J>
    {
        foreach (var nameContainer in list)
        {
            bakedDictionary.Add(nameContainer.Type, StringUtil.InsertCharacterBeforeCaps(nameContainer.Name, " "));
        }
    }

    protected override void InternalOnDestroy()
    {
    }

    /// <summary>
    /// The closed subclasses below give each serialized list a concrete element type for its enum.
    /// </summary>
    [Serializable]
    private class NameContainer<T> : INameContainer<T>
    {
        [SerializeField]
        private T _type = default;

        [SerializeField]
        private string _name = null;

        public T Type
        {
            get { return _type; }
        }

        public string Name
        {
            get { return _name; }
        }

        public void Set(T type, string name)
        {
            _type = type;
            _name = name;
        }
    }

    [Serializable]
    private class AbilityNameContainer : NameContainer<AbilityType>
    {
    }

    [Serializable]
    private class UnitTypeNameContainer : NameContainer<UnitType>
    {
    }
    
    [Serializable]
    private class ChestTypeNameContainer : NameContainer<ChestType>
    {
    }

    private interface INameContainer<T>
    {
        void Set(T type, string name);
        T Type { get; }

        string Name { get; }
    }
}
