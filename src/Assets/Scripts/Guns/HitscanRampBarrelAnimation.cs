using Beebyte.Obfuscator;
using MideRel.Extensions;
using UnityEngine;

/// <summary>
/// This component will append to a hitscan weapon that has rampup, will absorb rampup value and slowly accumulate
/// it to rotation of the required barrel transform
/// </summary>
public class HitscanRampupBarrelAnimation : MonoBehaviour
{
    [SerializeField]
    private Transform _barrel;

    [SerializeField]
    private Vector3 _maximumRotationSpeed;

    private float _rotationSpeed;

    private void Start()
    {
        // Barrel spin is visual only, so instances that are not clients drop the component.
        if (!WelrenexNetworkManager.IsClient)
        {
            Destroy(this);
            return;
        }
        
        var hitScanWeapon = transform.GetComponentInParents<Assets.Scripts.Weapons.HitscanWeapon>();

        if (hitScanWeapon == null)
        {
            Destroy(this);
            return;
        }

        hitScanWeapon.RampupRatioChanged += HitscanAbilityOnRampupRatioChanged;
        // Update stays off until a positive rampup is reported, so an idle barrel costs no
        // per-frame work.
        enabled = false;
    }

    private void HitscanAbilityOnRampupRatioChanged(float rampupRatio)
    {
        _rotationSpeed = rampupRatio;
        enabled = _rotationSpeed > 0f;
    }

    private void Update()
    {
        // Spin scales linearly with the rampup ratio; at 0.5 the barrel turns at half of
        // _maximumRotationSpeed per second.
        var deltaRotation = _maximumRotationSpeed * Time.deltaTime * _rotationSpeed;
        _barrel.Rotate(deltaRotation);
    }
}
