/*
 * Gives the local player's unit temporary range indicators. On Start it registers a handler with
 * the unit's abilities. Each registered ability that asks to show its range and has a positive
 * range gets an indicator instance, bound as a rectangle, cone or full circle depending on its
 * PhysicsCastData.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons.Utils;
using UnityEngine;

public class LocalPlayerRangeIndicator : MonoBehaviour
{
    private const string RangeIndicatorResourcePrefab = "FX/Temporary Range Indicator";
    private const string GrenadeIndicatorResourcePrefab = "FX/Temporary Grenade Indicator";

    private void Start()
    {
        // Without a BaseUnit there are no abilities to watch, so the component removes itself.
        var baseUnit = GetComponent<BaseUnit>();
        if (baseUnit == null)
        {
            Debug.LogError("LocalPlayerRangeIndicator: No baseunit on " + gameObject.name);
            Destroy(this);
            return;
        }
        baseUnit.Abilities.AbilityRegisteredHandler(AbilityRegisteredHandler);
    }

    private void AbilityRegisteredHandler(BaseAbility baseAbility, int i)
    {
        if (!baseAbility.ShouldTryToShowLocalPlayerRange)
            return;

        float range = baseAbility.GetAbilityRange();
        if (range <= 0)
            return;
        // ITappable abilities get the grenade prefab; every other ability gets the plain range
        // prefab.
        var indicatorPrefab = Resources.Load<RangeIndicator>(baseAbility is ITappable ? GrenadeIndicatorResourcePrefab : RangeIndicatorResourcePrefab);
        var temporaryRangeIndicator = Instantiate(indicatorPrefab);
        var physicsCastData = baseAbility.GetComponentInChildren<PhysicsCastData>();
        if (physicsCastData == null)
        {
            temporaryRangeIndicator.BindToAbility(baseAbility, range * 2, transform, 720, 0);
            return;
        }
        if (physicsCastData.Type == PhysicsCastType.Box)
        {
            temporaryRangeIndicator.BindToAbilityRectangle(baseAbility, transform, range * 2, physicsCastData.BoxSize.x, physicsCastData.CastDistanceFromOrigin);
            return;
        }
        // Cast types other than box and cone use 360, so they pass the same 720 as the
        // no-cast-data case above; a cone angle of 45 is passed as 90.
        float angle = physicsCastData.Type == PhysicsCastType.Cone ? physicsCastData.ConeAngle : 360;
        float offset = physicsCastData.CastDistanceFromOrigin;
        temporaryRangeIndicator.BindToAbility(baseAbility, range * 2, transform, angle * 2, offset);
    }
}
