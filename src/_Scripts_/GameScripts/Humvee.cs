/*
 * Drives a ground vehicle that moves only along the neighbour links of a grid pathfinding graph
 * and carries at most one gunner unit. HandleInput turns a free movement direction into the
 * heading of the best walkable neighbour of the nearest node. On clients, remote movement becomes
 * slerped rotation, wheel spin and a tilt value that Update eases back to level. The graph is
 * built in OnStartServer or, on pure clients, in FlagAsPlayerOwnedUnit, and destroyed buildings
 * queue bounds that Update flushes into it once per frame. Gunner attach and detach arrive through
 * the mountable unit's event, and ClearEvents removes all three subscriptions on death or
 * destruction.
 */
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units.Network;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using Pathfinding;
using UnityEngine;
using UnityEngine.Networking;

[Skip]
[JsonObject(memberSerialization: MemberSerialization.OptIn)]
[RequireComponent(requiredComponent: typeof(BaseNetworkedMountableUnit))]
public class Humvee : BaseUnit
{
    private const int BUILDING_GRAPH_COLLIDER_SCALE_FACTOR = 6;
    /// <summary>
    /// Passed to GetGraph, so each node links to up to eight neighbours and HandleInput picks among
    /// at most eight headings.
    /// </summary>
    public const NumNeighbours GRID_CONNECTIONS = NumNeighbours.Eight;
    
    private HumveeModel _humveeModel => (HumveeModel)VisualController.BaseUnitModel; // the model loads after this unit's Awake
    /// <summary>
    /// Set only through OnAttachedGunnerUnit; while it is non-null a second gunner is rejected.
    /// </summary>
    private HumveeGunner _attachedHumveeGunner;
    /// <summary>
    /// Stays null until a graph is requested; HandleInput passes input through and UpdateGraphs
    /// waits while it is null or has no nodes.
    /// </summary>
    private GridGraph _graph;
    /// <summary>
    /// Bounds queued by RefreshGraph and drained in one batch by UpdateGraphs.
    /// </summary>
    private List<Bounds> _boundsToUpdateList = new List<Bounds>();
    /// <summary>
    /// 0.5 is level; positive turns push it toward 1 and negative turns toward 0. It starts at 0,
    /// so the first ten Updates at the default tick of 0.05 raise it to 0.5.
    /// </summary>
    private float _tiltAnimationPercentage;
    private bool _rotating;
    /// <summary>
    /// Magnitude of the last non-zero remote movement; a positive value arms the stop animation,
    /// which resets it to 0.
    /// </summary>
    private float _previousMovementDirectionMagnitude;
    private bool _moving;

    [Tooltip("The amount of time it takes to lerp from current rotation to target rotation")]
    [SerializeField]
    [JsonProperty]
    private float _rotationLerpTime = 0.2f;

    [Tooltip("The node size this unit should build a graph from")]
    [SerializeField]
    [JsonProperty]
    private float _nodeSize = 1.1f;
    
    [Tooltip("The number of erode iterations to preform on the graph")]
    [SerializeField]
    [JsonProperty]
    private int _erodeIterations = 2;

    [Tooltip("The tick per frame we apply to the tilt animation (between 0f - 1f)")]
    [SerializeField]
    [JsonProperty]
    private float _tiltAnimationTickValue = 0.05f;
    
    [Tooltip("The amount of absolute delta angle we should start activating tilt animation from")]
    [SerializeField]
    [JsonProperty]
    private float _tiltAnimationThresholdDeltaAngle = 10f;
    
    [Tooltip("The amount of offset that should be applied to the Humvee's name canvas once the gunner unit entered it (aggregated name)")]
    [SerializeField]
    [JsonProperty]
    private float _coopNameOffset = 75f;

    public BaseNetworkedMountableUnit NetworkedMountableUnit { get; private set; }
    public Transform CannonTransform => _humveeModel.CannonTransform;
    public Transform LaserBeamFiringPoint => _humveeModel.LaserBeamFiringPoint;
    public Transform PlasmaCannonFiringPoint => _humveeModel.PlasmaCannonFiringPoint;

    public float NodeSize => _nodeSize;
    public int ErodeIterations => _erodeIterations;
    /// <summary>
    /// Clears bit 8 of the collision bitmask, so layer 8 is left out of the mask passed to
    /// GetGraph; e.g. 511 becomes 255.
    /// </summary>
    public int LayerMask => CollisionUtil.GetCollisionBitmask(gameObject) & ~(1 << 8);

    protected override void Awake()
    {
        base.Awake();

        // RequireComponent guarantees the component exists; this subscription is removed in
        // ClearEvents.
        NetworkedMountableUnit = GetComponent<BaseNetworkedMountableUnit>();
        NetworkedMountableUnit.AttachedGunnerUnit += OnAttachedGunnerUnit;
    }

    /// <summary>
    /// Shows the gunner model only while a gunner is attached. The label and second-player icon are
    /// updated only when a name canvas exists, and the icon shows while the seat is empty.
    /// </summary>
    private void SetHumveeGunner(bool isGunner)
    {
        _humveeModel.HumveeGunnerModel.gameObject.SetActive(isGunner);

        if (UiController.NameCanvas)
        {
            SetupHumveeNameLabel(isGunner);
            UiController.NameCanvas.SetSecondPlayerRequiredIconVisibility(!isGunner);
        }
    }

    /// <summary>
    /// With a gunner, the label holds the gunner's name over the driver's and is lifted by
    /// _coopNameOffset; without one it shows the driver's name at height 0. If a gunner is
    /// requested but none is attached, it warns and leaves the label as it was.
    /// </summary>
    private void SetupHumveeNameLabel(bool isGunner)
    {
        var name = PlayerName;
        var height = 0f;
        
        if (isGunner)
        {
            if (_attachedHumveeGunner == null)
            {
                Debug.LogWarning("AttachedHumveeGunner is null, cannot assign NameCanvas");
                return;
            }

            name = $"{_attachedHumveeGunner.PlayerName}\n{PlayerName}";
            height = _coopNameOffset;
        }
        
        UiController.NameCanvas.Setup(name, false, height);
    }

    private void OnAttachedGunnerUnit(BaseGunnerUnit gunnerUnit)
    {
        // A null gunner is the detach signal.
        if (gunnerUnit == null)
        {
            DeassignGunner();
            return;
        }
        
        // A second gunner, or one that is not a HumveeGunner, logs an error and leaves the current
        // state unchanged.
        if (_attachedHumveeGunner != null)
        {
            Debug.LogError("Already has an attached gunner. cannot assign another one");
            return;
        }

        if (!(gunnerUnit is HumveeGunner humveeGunner))
        {
            Debug.LogError("The supplied BaseGunnerUnit is not of type HumveeGunner");
            return;
        }
        
        _attachedHumveeGunner = humveeGunner;
        // Registers damage the gunner inflicts on this unit's event handler as well, keeping the
        // original damager.
        _attachedHumveeGunner.EventHandler.DamageInflicted += AttachedHumveeGunnerOnDamageInflicted;
        SetHumveeGunner(true);

        // The range indicator goes on the gunner only when this vehicle is owned locally.
        if (IsMine)
        {
            _attachedHumveeGunner.gameObject.AddComponent<LocalPlayerRangeIndicator>();
        }
    }

    private void AttachedHumveeGunnerOnDamageInflicted(BaseAbility ability, float damageAmount, Damageable target, BaseUnit damager)
    {
        // The cast truncates the amount, e.g. 12.9 is registered as 12.
        EventHandler.RegisterDamageCausedByUnit(ability, (int)damageAmount, target, damager);
    }

    /// <summary>
    /// Still hides the gunner model and resets the label when no gunner was attached.
    /// </summary>
    private void DeassignGunner()
    {
        if (_attachedHumveeGunner != null)
        {
            _attachedHumveeGunner.EventHandler.DamageInflicted -= AttachedHumveeGunnerOnDamageInflicted;
        }
        
        _attachedHumveeGunner = null;
        SetHumveeGunner(false);
    }

    /// <summary>
    /// Gives the base handler a MovementAngle snapped to a grid neighbour. With no input direction
    /// or no usable graph, the input passes through untouched.
    /// </summary>
    public override void HandleInput(PlayerInputCommandInput input, bool isFirstExecution)
    {
        // 32767 is short.MaxValue and marks "no heading". It is kept when no walkable neighbour
        // lies within 90 degrees of the input, and RotateVehicle ignores it.
        short movementAngle = 32767;

        if (input.MovementDirection == Vector3.zero || _graph == null || _graph.nodes.Length == 0)
        {
            base.HandleInput(input, isFirstExecution);
            return;
        }
        
        var nearestNode = _graph.GetNearestForce(transform.position, NNConstraint.Default);

        //Only walk in 8 predefined directions, fake a smoother visual movement by rotating towards these directions
        var node = (GridNode) nearestNode.node;
        var walkableDirections = GetWalkableDirections(node);
        var selectedDirection = GetSelectedWalkableDirection(walkableDirections, input.MovementDirection);
        if (selectedDirection != Vector3.zero)
        {
            movementAngle = selectedDirection.AsShortAngle();
        }

        input.MovementAngle = movementAngle;
        base.HandleInput(input, isFirstExecution);
    }

    /// <summary>
    /// Turns a fraction of the way toward the target yaw on each call, spins the wheels and feeds
    /// the yaw after this step into the tilt logic.
    /// </summary>
    private void RotateVehicle(short targetAngle)
    {
        if (targetAngle == 32767)
        {
            return; // game will send an angle of 32767 in case where input direction is Vector3.zero
        }
        var originalRotation = transform.rotation;
        var targetRotation = Quaternion.Euler(new Vector3(0f, targetAngle, 0));
        var newRotation = Quaternion.Slerp(originalRotation, targetRotation, _rotationLerpTime * Time.deltaTime);
        transform.rotation = newRotation;
        _humveeModel.WheelsRotatorController.SetRotators(true);
        SetHumveeTiltAnimation(transform.eulerAngles.y, targetAngle);
    }

    /// <summary>
    /// Returns unit vectors from the node to each walkable connected node, so only angles count
    /// when compared. It returns null when the node or its connections are missing and an empty
    /// list when none is walkable.
    /// </summary>
    private List<Vector3> GetWalkableDirections(GridNode node)
    {
        if (node == null || node.connectedGridNodes == null) return null;
        
        var nodes = node.connectedGridNodes;
        var walkableDirections = new List<Vector3>();
        for (var i = 0; i < nodes.Length; i++)
        {
            if (!nodes[i].Walkable) continue;

            var direction = (((Vector3) nodes[i].position) - ((Vector3) node.position)).normalized;
            walkableDirections.Add(direction);
        }

        return walkableDirections;
    }

    /// <summary>
    /// Picks the direction with the largest dot product, i.e. the smallest angle to the input. E.g.
    /// for input (0.9, 0, 0.44), east scores 0.9 and north-east (0.707, 0, 0.707) about 0.95, so
    /// north-east wins. On a tie the first direction found is kept.
    /// </summary>
    private Vector3 GetSelectedWalkableDirection(List<Vector3> walkableDirections, Vector3 movementDirection)
    {
        if (walkableDirections == null) return Vector3.zero;
        
        var selectedDirection = Vector3.zero;
        var bestDot = -1f;
        
        foreach (var direction in walkableDirections)
        {
            var dot = Vector3.Dot(movementDirection, direction);
            if (dot > bestDot)
            {
                bestDot = dot;
                selectedDirection = direction;
            }
        }
        
        // A best dot below 0 means every walkable neighbour points more than 90 degrees away, so
        // no heading is chosen.
        if (bestDot < 0f) return Vector3.zero;

        return selectedDirection;
    }

    protected override void OnInternalDestroy()
    {
        base.OnInternalDestroy();
        ClearEvents();
    }

    /// <summary>
    /// Reached from several teardown paths, so repeats must be harmless: removing an unsubscribed
    /// handler does nothing, and the gunner branch runs only while one is attached. Unity's bool
    /// check treats a destroyed gunner as absent.
    /// </summary>
    private void ClearEvents()
    {
        NetworkedMountableUnit.AttachedGunnerUnit -= OnAttachedGunnerUnit;
        
        Building.BuildingDestroyedOnClientGlobally -= OnBuildingDestroyedClientGlobally;

        if (_attachedHumveeGunner)
        {
            _attachedHumveeGunner.EventHandler.DamageInflicted -= AttachedHumveeGunnerOnDamageInflicted;
            _attachedHumveeGunner = null;
        }
    }

    private void Update()
    {
        // Disables itself when not a client, so graph updates and tilt run only on clients.
        if (!isClient)
        {
            enabled = false;
            return;
        }

        // Queued graph updates are applied before the animation steps each frame.
        UpdateGraphs();
        TryPlayHumveeStopAnimation();
        TiltHumvee();
    }

    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        // Position plus the base follow offset, pushed ahead along the current velocity scaled by
        // the follow distance multiplier.
        return CameraController.OriginalCameraFollowDelta + transform.position + (MovementController.Velocity.AsVector3() * CameraController.CameraFollowDistanceMultiplier);
    }

    protected override void OnStartClientWithLocalPlayerControllerAssigned()
    {
        base.OnStartClientWithLocalPlayerControllerAssigned();
        // Start with the gunner seat shown as empty.
        SetHumveeGunner(false);
    }

    public override void FlagAsPlayerOwnedUnit()
    {
        base.FlagAsPlayerOwnedUnit();
        // A host already built its graph in OnStartServer and returns here without subscribing to
        // building destruction, so only pure clients queue building bounds.
        if (isServer) return;

        _graph = GetGraph();
        Building.BuildingDestroyedOnClientGlobally += OnBuildingDestroyedClientGlobally;
    }

    public override void RemoteUnitMovedOnClient(Vector3 delta)
    {
        // A zero delta means the remote unit stopped.
        if (delta == Vector3.zero)
        {
            StopHumvee();
            return;
        }
        
        _moving = true;
        _previousMovementDirectionMagnitude = delta.magnitude;
        RotateVehicle(delta.AsShortAngle());
    }

    protected override void UnitDiedOnClient()
    {
        base.UnitDiedOnClient();
        ClearEvents();
    }

    public override void OnNetworkDestroy()
    {
        base.OnNetworkDestroy();
        ClearEvents();
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        _graph = GetGraph();
    }

    protected override void UnitDiedOnServer()
    {
        base.UnitDiedOnServer();
        ClearEvents();
    }

    private GridGraph GetGraph()
    {
        // On clients, the pathfinding graphs and influence map are first rebuilt over the active
        // game bounds. FlushGraphUpdates forces those updates to finish before the refresh and the
        // graph request.
        if (isClient)
        {
            /* in this stage the segment's data should be enough in order to extract the BB. THis is useful for preloading the grid graph */
            Bounds bounds = NetworkedSegmentManager.Instance.ActiveGameBounds;
            InfluenceMapManager.instance.SetupBounds(bounds);
            AstarPath.active.UpdateGraphs(bounds);
            AstarPath.active.FlushGraphUpdates();
            InfluenceMapManager.instance.Refresh(bounds);
        }

        var mask = LayerMask;
        // Requested with this unit's node size, erosion count, mask and eight-way connections.
        return InfluenceMapManager.instance.GetGraph(_nodeSize, _erodeIterations, mask, GRID_CONNECTIONS);
    }

    private void OnBuildingDestroyedClientGlobally(Building building)
    {
        RefreshGraph(building);
    }

    /// <summary>
    /// Expects a BoxCollider on the building. It queues the collider box scaled by 6 around its
    /// centre, e.g. a 2×3×2 collider yields 12×18×12 bounds, and leaves the graph work to
    /// UpdateGraphs.
    /// </summary>
    private void RefreshGraph(Building building)
    {
        var boxCollider = building.GetComponent<BoxCollider>();
        var buildingBounds = new Bounds(building.transform.position + boxCollider.center, boxCollider.size * 6f);
        _boundsToUpdateList.Add(buildingBounds);
    }

    /// <summary>
    /// Applies all queued bounds with one flush and one influence-map refresh, then empties the
    /// queue. While the graph is missing or empty, the queue is kept for a later frame.
    /// </summary>
    private void UpdateGraphs()
    {
        if (_graph == null || _graph.nodes.Length == 0 || _boundsToUpdateList.Count == 0) return;
        
        foreach (var bounds in _boundsToUpdateList)
        {
            AstarPath.active.UpdateGraphs(bounds);
        }
        
        AstarPath.active.FlushGraphUpdates();
        InfluenceMapManager.instance.Refresh(_boundsToUpdateList);
        _boundsToUpdateList.Clear();
    }

    /// <summary>
    /// Mathf.DeltaAngle gives the signed shortest turn in [-180, 180]. E.g. from 350 toward 20 it
    /// is +30, above the default threshold of 10, so the tilt is nudged up; a turn of 8 clears
    /// _rotating.
    /// </summary>
    private void SetHumveeTiltAnimation(float originalRotation, short targetAngle)
    {
        var deltaAngle = Mathf.DeltaAngle(originalRotation, targetAngle);
        if (Mathf.Abs(deltaAngle) > _tiltAnimationThresholdDeltaAngle)
        {
            _rotating = true;
            SetTiltAnimationPercentage(_rotating, deltaAngle);
        }
        else
        {
            _rotating = false;
        }
    }

    /// <summary>
    /// Plays the stop tilt once after the vehicle comes to rest. It needs not moving, zero velocity
    /// and a recorded positive magnitude, then resets the magnitude so it does not repeat.
    /// </summary>
    private void TryPlayHumveeStopAnimation()
    {
        if (_moving) return;
        
        if (MovementController.Velocity.magnitude <= 0f && _previousMovementDirectionMagnitude > 0f)
        {
            _humveeModel.HumveeStopAnimationTiltController.Play(0.5F);
            _previousMovementDirectionMagnitude = 0f;
        }
    }

    /// <summary>
    /// Called every frame without a deltaAngle, so while rotating the percentage is left alone and
    /// otherwise it eases toward 0.5. Only RotateVehicle pushes it away from level.
    /// </summary>
    private void TiltHumvee()
    {
        SetTiltAnimationPercentage(_rotating);
        _humveeModel.TilerController.Tilt(_tiltAnimationPercentage);
    }

    /// <summary>
    /// When not rotating, it moves one tick toward 0.5, e.g. 0.65 becomes 0.60. When rotating with
    /// a non-zero delta, a positive delta raises it while below 1 and a negative one lowers it
    /// while above 0.
    /// </summary>
    private void SetTiltAnimationPercentage(bool isRotating, float deltaAngle = 0f)
    {
        if (!isRotating)
        {
            if (_tiltAnimationPercentage > 0.5f)
            {
                _tiltAnimationPercentage -= _tiltAnimationTickValue;
            }
            
            if (_tiltAnimationPercentage < 0.5f )
            {
                _tiltAnimationPercentage += _tiltAnimationTickValue;
            }
        } else if (isRotating && deltaAngle != 0f)
        {
            if (deltaAngle > 0f && _tiltAnimationPercentage < 1f)
            {
                _tiltAnimationPercentage += _tiltAnimationTickValue;
            }
            
            if (deltaAngle < 0f && _tiltAnimationPercentage > 0f)
            {
                _tiltAnimationPercentage -= _tiltAnimationTickValue;
            }
        }
    }    

    /// <summary>
    /// Acts once per stop: clears the movement and rotation flags, stops the wheels and forces zero
    /// velocity.
    /// </summary>
    private void StopHumvee()
    {
        if (!_moving) return;
        _moving = false;
        _rotating = false;
        _humveeModel.WheelsRotatorController.SetRotators(false);
        MovementController.SetForcedVelocity(Vector2.zero);
    }
}
