/*
 * Places spawns at the owner's artillery crosshair, flattened to 2D. If no crosshair is assigned,
 * it logs an error and uses the base spawn position instead.
 */
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class ArtillerySpawnAbility : SpawnAbility
    {
        protected override Vector2 GetSpawnPosition()
        {
            if (OwningBaseUnit.ArtilleryController.Crosshair == null)
            {
                Debug.LogError("ArtillerySpawnAbility called GetSpawnPosition when the owning base unit has no crosshair!");
                return base.GetSpawnPosition();
            }

            return OwningBaseUnit.ArtilleryController.Crosshair.transform.position.ToVector2();
        }
    }
}
