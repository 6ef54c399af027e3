/*
 * Watches a trigger sphere for a living, free mountable unit near its parent unit and remembers
 * the latest one as CurrentMountableUnit. For human players it also shows or hides the shared
 * mount button. The collider starts disabled in Awake and is switched on a tenth of a second after
 * Start, so trigger callbacks only begin after that delay.
 */
using Assets.Scripts.Units.Network;
using UnityEngine;

/// <summary>
/// Reponsible for detecting free mountable units on the ground. 
/// </summary>
[RequireComponent(typeof(SphereCollider))]
[Beebyte.Obfuscator.NoNeedToSkip]
public class FreeMountableUnitDetector : MonoBehaviour
{
    #region Fields

    private BaseUnit _baseUnit;
    private BaseNetworkedMountableUnit _currentMountableUnit;
    
    #endregion Fields

    #region Properties

    public BaseNetworkedMountableUnit CurrentMountableUnit
    {
        get
        {
            return _currentMountableUnit;
        }
    }

    #endregion Properties

    #region Methods

    void Awake()
    {
        _baseUnit = GetComponentInParent<BaseUnit>();
        if(_baseUnit == null)
        {
            Debug.LogError("FreeMountableUnitDetector is expected to be nested under a BaseUnit", gameObject);
            // Only this component is removed; the GameObject and its other components stay in
            // place.
            Destroy(this);
            return;
        }

        GetComponent<Collider>().enabled = false;
    }

    void Start()
    {
        // This is invoked by method name, so renaming EnableCollider breaks the call without a
        // compile error.
        Invoke("EnableCollider", 0.1f);
    }

    private void EnableCollider()
    {
        GetComponent<Collider>().enabled = true;
    }

    private void OnTriggerStay(Collider other)
    {
        BaseNetworkedMountableUnit mountableUnit = FindMountableUnit(other);
        if (mountableUnit == null)
        {
            return;
        }

        // A dead or occupied unit clears the selection only if it is the one currently offered.
        // Any other unusable unit nearby leaves the current choice untouched.
        if (!mountableUnit.Damageable.IsAlive || !mountableUnit.IsFree)
        {
            if (mountableUnit != _currentMountableUnit)
            {
                return;
            }

            _currentMountableUnit = null;
            if (MonoSingleton<MountableUnitButton>.instance && !_baseUnit.IsBotPlayer)
            {
                MonoSingleton<MountableUnitButton>.instance.Hide();
            }

            return;
        }

        // When several free units overlap, the last one reported in a physics step becomes the
        // current one.
        _currentMountableUnit = mountableUnit;

        if (MonoSingleton<MountableUnitButton>.instance && !_baseUnit.IsBotPlayer)
        {
            MonoSingleton<MountableUnitButton>.instance.Show(_currentMountableUnit.Type, MountableUnitButtonType.Enter);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        _currentMountableUnit = null;
        if (MonoSingleton<MountableUnitButton>.instance && !_baseUnit.IsBotPlayer)
        {
            MonoSingleton<MountableUnitButton>.instance.Hide();
        }
    }

    private BaseNetworkedMountableUnit FindMountableUnit(Collider other)
    {
        return other.transform.GetComponentInParent<BaseNetworkedMountableUnit>();
    }

    #endregion Methods
}
