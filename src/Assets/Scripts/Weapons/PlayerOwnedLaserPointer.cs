/*
 * Gives the local player's unit a laser pointer on its first weapon. When the unit is flagged as
 * local, TryBind unhooks itself and removes this component from units that are not the player's.
 * Otherwise it registers a callback that attaches one laser to the firing point of the first
 * weapon ability reported.
 */
namespace Assets.Scripts.Weapons
{
    using Assets.Scripts.Abilities;
    using Assets.Scripts.Utils;
    using UnityEngine;

    [RequireComponent(typeof(BaseUnit))]
    public class PlayerOwnedLaserPointer : MonoBehaviour
    {
        private bool _didBind;

        void Awake()
        {
            BaseUnit baseUnit = GetComponent<BaseUnit>();
            baseUnit.FlaggedAsLocalPlayerUnit += TryBind;
        }

        void FindFirstWeaponAbility(BaseAbility baseAbility, int i)
        {
            // The flag limits binding to one laser even when several weapons are reported.
            if(_didBind) return;
            BaseWeapon baseWeapon = baseAbility as BaseWeapon;
            if(baseWeapon == null) return;

            LaserPointer prefab = Resources.Load<LaserPointer>("FX/Laser Pointer");
            LaserPointer laserInstance = Instantiate(prefab);
            float abilityRange = AbilityUtil.GetAbilityRange(baseWeapon, false);
            // Only a finite weapon range is passed to the laser.
            if(abilityRange != Mathf.Infinity)
            {
                laserInstance.Init(abilityRange);
            }
            laserInstance.transform.parent = baseWeapon.FiringPoint;
            laserInstance.transform.localRotation = Quaternion.identity;
            laserInstance.transform.localPosition = Vector3.zero;
            _didBind = true;
        }

        void TryBind()
        {
            BaseUnit baseUnit = GetComponent<BaseUnit>();
            baseUnit.FlaggedAsLocalPlayerUnit -= TryBind;
            if(!baseUnit.IsMine)
            {
                Destroy(this);
                return;
            }

            baseUnit.Abilities.AbilityRegisteredHandler(FindFirstWeaponAbility);
        }
    }
}
