/*
 * Holds the Humvee's serialized references to its visual parts: the tilting and wheel-spinning
 * controllers, the stop tilt animator, the cannon transform, the two weapon firing points and the
 * gunner dummy model. Each one is exposed through a read-only getter. No code here assigns them,
 * so they come only from serialized prefab or inspector data and stay null until set there. It
 * extends BaseUnitModel with these Humvee-specific parts.
 */
using Assets.Scripts.Units;
using UnityEngine;

/// <summary>
/// The model (is a sub-object visual the upper "main" object transform i.e. the whole unit's visuals) for the Humvee
/// </summary>
public class HumveeModel : BaseUnitModel
{
    [Tooltip("The tilter controller component which is in charge of tilting the humvee's body and turning its front wheels")]
    [SerializeField]
    private TilterController _tilerController = null;
    public TilterController TilerController
    {
        get { return _tilerController; }
    }

    [Tooltip("The wheels rotator controller - enables or disables the wheels rotation (driving/stopping)")]
    [SerializeField]
    private RotatorController _wheelsRotatorController = null;
    public RotatorController WheelsRotatorController
    {
        get { return _wheelsRotatorController; }
    }

    [SerializeField]
    [Tooltip("The humvee stop animation controller")]
    private TilterAnimator _humveeStopAnimationTiltController = null;
    public TilterAnimator HumveeStopAnimationTiltController
    {
        get { return _humveeStopAnimationTiltController; }
    }

    [SerializeField]
    [Tooltip("The humvee's cannon transform")]
    private Transform _cannonTransform = null;
    public Transform CannonTransform
    {
        get { return _cannonTransform; }
    }

    [Tooltip("The laser beam firing point - the HumveeGunner uses this to assign his weapon")]
    [SerializeField]
    private Transform _laserBeamFiringPoint = null;
    public Transform LaserBeamFiringPoint { get { return _laserBeamFiringPoint; } }

    [Tooltip("The plasma cannon firing point - the HumveeGunner uses this to assign his weapon")]
    [SerializeField]
    private Transform _plasmaCannonFiringPoint = null;
    public Transform PlasmaCannonFiringPoint { get { return _plasmaCannonFiringPoint; } }

    [Tooltip("The HumveeGunner dummy model which is enabled when the gunner is inside the humvee")]
    [SerializeField]
    private Transform _humveeGunnerModel = null;
    public Transform HumveeGunnerModel { get { return _humveeGunnerModel; } }
}
