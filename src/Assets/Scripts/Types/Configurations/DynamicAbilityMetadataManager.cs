/*
 * Static cache of ability metadata loaded from the "Data/abilities" JSON resource. InitData is a
 * coroutine that loads the asset asynchronously, deserializes it asynchronously, and then waits
 * until the container is stored. The lookup methods read that container directly, so they need
 * InitData to have finished first. ValidateAbilityMetaData logs every pair of abilities of one
 * unit type that share both Slot and Index.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using MideRel.Utils;
using UnityEngine;

public static class DynamicAbilityMetadataManager
{
    private static bool _isInit;
    private static bool _isInitializing;

    private static DynamicAbilityMetadataContainer _abilityMetadataContainer;

    public static IEnumerator InitData()
    {
        // A second call made while loading is in progress ends at once instead of waiting for the
        // data.
        if (_isInit || _isInitializing) yield break;

        _isInitializing = true;

        var request = Resources.LoadAsync<TextAsset>("Data/abilities");
        yield return request;
        var data = ((TextAsset) request.asset).text;
        JsonUtil.DeserializeAsync<DynamicAbilityMetadataContainer>(data, true).Done(container =>
        {
            _abilityMetadataContainer = container;

            _isInitializing = false;
            _isInit = true;
        });

        while (!_isInit) yield return null;
    }

    private static void ValidateAbilityMetaData()
    {
        // Each index is cast to UnitType, which matches the enum's members only when they are
        // numbered 0 to count-1.
        for (var i = 0; i < Enum.GetValues(typeof(UnitType)).Length; i++)
        {
            var unitType = (UnitType) i;
            var metadatas = GetUnitDynamicAbilityMetadatas(unitType);
            if (metadatas == null || metadatas.Length < 2) continue;
            for (int j = 0; j < metadatas.Length; j++)
            {
                var metadata1 = metadatas[j];
                for (int k = 0; k < metadatas.Length; k++)
                {
                    if (j == k) continue;
                    var metadata2 = metadatas[k];
                    // Both orderings are visited, so each duplicate pair is logged twice.
                    if (metadata1.Slot == metadata2.Slot && metadata1.Index == metadata2.Index)
                    {
                        Debug.LogError($"Found duplicate abilities! {metadata1} and {metadata2}");
                    }
                }
            }
        }
    }

    public static DynamicAbilityMetadata GetDynamicAbilityMetadataById(AbilityType id)
    {
        // Returns null when no ability has this id.
        return _abilityMetadataContainer.Abilities.FirstOrDefault(metadata => metadata.Id == id);
    }

    /// <summary>
    /// With no slot, returns all of the unit's abilities; with a slot, only those in it. Returns an
    /// empty array when nothing matches.
    /// </summary>
    public static DynamicAbilityMetadata[] GetUnitDynamicAbilityMetadatas(UnitType unitType, byte? slot = null)
    {
        if (slot == null)
        {
            return _abilityMetadataContainer.Abilities
                .Where(metadata => metadata.UnitType == unitType)
                .ToArray();
        }

        return _abilityMetadataContainer.Abilities
            .Where(metadata => metadata.UnitType == unitType && metadata.Slot == slot.Value)
            .ToArray();
    }
}
