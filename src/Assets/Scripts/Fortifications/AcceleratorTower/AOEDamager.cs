/*
 * Deals area damage from a networked object. Once started on the server, it applies explosive
 * damage around its position every _damageInterval seconds and destroys itself across the network
 * after _duration. Each hit uses the PhysicsCastData range, the dynamic damage amount, the layer
 * mask and the owning unit. When the object is assigned to the local player, the same repeating
 * damage starts there too.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(PhysicsCastData))]
public class AOEDamager : PlayerOwnedServerObject
{
    [SerializeField]
    [Tooltip("The layers to be damaged by this ability")]
    private LayerMask _damageMask;

    [SerializeField]
    [Tooltip("Dynamic damage amount the ability causes")]
    private DynamicDamageAmount _dynamicDamageAmount;

    [Range(0.1f, 10)]
    [Tooltip("How long should this object exist and cause damage")]
    [SerializeField]
    private float _duration;

    [Range(0.1f, 5)]
    [Tooltip("How often should this object cause damage")]
    [SerializeField]
    private float _damageInterval;

    private PhysicsCastData _physicsCastData;

    private void Awake()
    {
        _physicsCastData = GetComponent<PhysicsCastData>();
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // The first hit comes after one interval, not at once. For example, 2 seconds at
        // 0.5-second intervals gives about four hits before destruction.
        InvokeRepeating("ApplyDamage", _damageInterval, _damageInterval);
        Invoke("DestroyDamager", _duration);
    }

    [Server]
    private void DestroyDamager()
    {
        // A runtime check for the [Server] rule: on a client it only logs and returns.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void AOEDamager::DestroyDamager()' called on client");
            return;
        }

        NetworkServer.Destroy(gameObject);
    }

    private void ApplyDamage()
    {
        DamageManager.ApplyExplosiveDamage(null, transform.position, _physicsCastData.ActualRange, _dynamicDamageAmount.CalculatedDamage, (int) _damageMask, Owner);
    }

    protected override void OnAssignedToLocalPlayer(BaseUnit owner)
    {
        base.OnAssignedToLocalPlayer(owner);

        InvokeRepeating("ApplyDamage", _damageInterval, _damageInterval);
    }

    #region UNET

    private void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        var writeOccurred = false;
        // Writes only the base class state and reports whether the base wrote anything.
        var foo = base.OnSerialize(writer, forceAll);

        writeOccurred |= foo;

        return writeOccurred;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }

    #endregion
}
