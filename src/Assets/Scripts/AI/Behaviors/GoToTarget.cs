using BehaviorDesigner.Runtime.Tasks;
using Pathfinding;
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.AI.Influence_Maps;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;

/// <summary>
/// Calculates path towards target.
/// </summary>
public class GoToTarget : UnitAction<BaseUnit>
{
    #region map directives

    /// <summary>
    /// Position delta.
    /// </summary>
    public BehaviorDesigner.Runtime.SharedVector2 MovementDirection;

    /// <summary>
    /// Target rotation. For unit rotation.
    /// </summary>
    public SharedShort Rotation;

    /// <summary>
    /// We cant use setrotation on the helos
    /// </summary>
    public BehaviorDesigner.Runtime.SharedQuaternion RealRotation;

    /// <summary>
    /// Lock position until pocket updates.
    /// </summary>
    public BehaviorDesigner.Runtime.SharedFloat PathTileLock;

    /// <summary>
    /// Minimum distance the unit tries to keep.
    /// </summary>
    public BehaviorDesigner.Runtime.SharedFloat MinDistance;

    /// <summary>
    /// True if we should lock rotation so it points directly towards pinpoint target
    /// </summary>
    public BehaviorDesigner.Runtime.SharedBool LockRotation;

    /// <summary>
    /// Turn off success monitor.
    /// </summary>
    public BehaviorDesigner.Runtime.SharedBool NeverSucceed;

    /// <summary>
    /// Set to true when the end of the path is reached.
    /// </summary>
    public BehaviorDesigner.Runtime.SharedBool ReachedTargetTrigger;

    /// <summary>
    /// When true, having no path yet fails instead of succeeding.
    /// </summary>
    public BehaviorDesigner.Runtime.SharedBool FailOnNoPath;

    #endregion

    #region protected members

    /// <summary>
    /// If aggregator is attached, this is a pointer to it.
    /// </summary>
    protected InfluenceMapDirectives Directives;

    protected Seeker PathSeeker;
    protected Path Path;
    /// <summary>
    /// 0.2 squared: the last node counts as reached within 0.2 units.
    /// </summary>
    private const float MIN_STOPPING_DISTANCE_SQUARED = 0.040000003f;
    /// <summary>
    /// Minimum seconds between path requests, measured in fixed time.
    /// </summary>
    private const float MIN_PATHFINDING_SCAN_INTERVAL = 0.15f;
    private int _currentNode;
    private Transform _currentTransform;
    private float _lastTimeScanned;
    private GridGraph _tutorialGraph;

    #endregion

    #region private members

    private List<GraphNode> _nodes;
    private Vector3 _currentPosition;
    private float _minLength;
    private int _nodeCount;
    private int _nodeIndex;
    private float _deltaLength;
    private Vector3 _delta;
    private float _distance;

    #endregion

    public override void OnAwake()
    {
        base.OnAwake();

        // Minions other than LootGoblin steer by their parent monster's directives.
        if (_unit.Type.IsMinionUnitType() && _unit.Type != UnitType.LootGoblin)
        {
            Directives = ((Assets.Scripts.Units.Monster.BaseMinion)_unit).ParentMonster.MinionInflunceDirectives;
        }
        else
        {
            Directives = GetComponent<InfluenceMapDirectives>();
        }

        // Without directives, a TutorialAI graph is the fallback.
        if (Directives == null)
        {
            var tutorial = GetComponent<TutorialAI>();

            if (tutorial != null)
            {
                _tutorialGraph = tutorial.Graph;
            }
        }

        PathSeeker = GetComponent<Seeker>();
    }

    public override void OnStart()
    {
        // In artillery mode paths start from and steer the crosshair, not the unit.
        _currentTransform = _unit.ArtilleryController.IsArtilleryMode ? _unit.ArtilleryController.Crosshair.transform : transform;
    }

    /// <summary>
    /// Simple method that starts seeking for path.
    /// </summary>
    /// <param name="target">Target position.</param>
    protected void SeekTarget(Vector3 target)
    {
        if (PathSeeker == null)
        {
            // Retried here in case the Seeker was not present at awake.
            PathSeeker = GetComponent<Seeker>();

            if (PathSeeker == null)
            {
                return;
            }
        }

        // If Seeker is still working please don't bother it.
        // This line does not only save performance, but also prevents crash with exception about waiting for Path to be calculated.
        if (PathSeeker.IsDone() == false)
        {
            return;
        }

        // Throttle: a request at 1.00 blocks further requests until 1.15.
        if (Time.fixedTime - _lastTimeScanned < MIN_PATHFINDING_SCAN_INTERVAL)
        {
            return;
        }

        _lastTimeScanned = Time.fixedTime;

        /// Use InfluenceMapDirectives graph. If it is not available, use default graph.
        int mask;

        // Graph priority: directives, then the tutorial graph, then a shared graph built from the
        // unit's collision mask.
        if (Directives == null && _tutorialGraph != null)
        {
            mask = (int)_tutorialGraph.graphIndex;
        }
        else if (Directives != null)
        {
            mask = (int)Directives.InfluenceMap.Graph.graphIndex;
        }
        else
        {
            var collision = CollisionUtil.GetCollisionBitmask(_unit.gameObject);
            collision &= ~((1 << 27) | (1 << 30));
            collision &= ~(1 << 14);

            mask = (int)MonoSingleton<InfluenceMapManager>.instance.GetGraph(1f, 1, collision, NumNeighbours.Four, false).graphIndex;
        }

        // The graph index becomes a one-bit mask, e.g. index 3 gives 8. The callback resets
        // _currentNode, so a new path is followed from its first node.
        PathSeeker.StartPath(_currentTransform.position, target, path => 
        { 
            Path = path;
            _currentNode = 0;

        }, 1 << mask);
    }

    public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
    {
        // Before the first path arrives the task ends at once instead of running.
        if (Path == null)
        {
            return NeverSucceed.Value || FailOnNoPath.Value == true ? TaskStatus.Failure : TaskStatus.Success;
        }

        _nodes = Path.path;

        // An empty path cannot be followed and fails.
        if (_nodes.Count == 0)
        {
            return TaskStatus.Failure;
        }

        _currentPosition = _currentTransform.position;

        // All distances here are squared, so PathTileLock is compared as a squared distance.
        _minLength = ((Vector3)_nodes[_currentNode].position - _currentPosition).sqrMagnitude;
        _nodeCount = _nodes.Count;
        _nodeIndex = _currentNode + 1;

        // Iterate through the Path
        while (_nodeIndex < _nodeCount)
        {
            _deltaLength = ((Vector3)_nodes[_nodeIndex].position - _currentPosition).sqrMagnitude;

            // If we're already close to our transform, don't set the movement direction to current NODE, it's too close. Go to a next one.    
            if (_deltaLength >= _minLength && _minLength >= PathTileLock.Value)
            {
                break;
            }

            _minLength = _deltaLength;
            _currentNode = _nodeIndex;

            _nodeIndex++;
        }

        _delta = (Vector3)_nodes[_currentNode].position - _currentPosition;
        // Straight-line distance to the last node, not the remaining path length.
        _distance = Vector3.Distance((Vector3)_nodes[_nodeCount - 1].position, _currentPosition);

        // Stop on the last node within 0.2 units, or when the path end is within MinDistance in a
        // straight line.
        if ((_currentNode == _nodeCount - 1 && _delta.sqrMagnitude <= MIN_STOPPING_DISTANCE_SQUARED) || MinDistance.Value >= _distance)
        {
            MovementDirection.SetValue(Vector2.zero);
            ReachedTargetTrigger.SetValue(true);

            // NeverSucceed keeps the task running after arrival.
            return NeverSucceed.Value ? TaskStatus.Running : TaskStatus.Success;
        }

        // Movement is the raw offset to the current node, not normalized.
        MovementDirection.SetValue(_delta.ToVector2());
        RealRotation.SetValue(Quaternion.Euler(0, _delta.normalized.AsShortAngle(), 0));

        // RealRotation is always updated; Rotation only while rotation is not locked.
        if (!LockRotation.Value)
        {
            Rotation.SetValue(_delta.normalized.AsShortAngle());
        }

        return TaskStatus.Running;
    }
}
