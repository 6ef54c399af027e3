using System;
using Assets.Scripts.Types;
using BehaviorDesigner.Runtime;
using Behavior_Designer.Runtime.Variables;
using Pathfinding;
using UnityEngine;

/// <summary>
/// Drives a tutorial dummy (the scripted monster of the game tutorial) through its behavior tree: the tutorial steps
/// pick a behavior and its target, the tree acts on them and reports the state it resolved (TriggerTutorialStateEnd).
/// The dummy paths over its own graph, since it has no influence directives (GoToTarget).
/// </summary>
[RequireComponent(typeof(BehaviorTree))]
public class TutorialAI : MonoBehaviour
{
    public const string StateVariable = "State";
    public const string TargetVariable = "Target";
    public const string DamageableVariable = "Damageable";
    public const string MinLifePercentageVariable = "MinLifePercentage";
    public const string FollowTargetVariable = "FollowTarget";
    public const string MinDistanceVariable = "MinDistance";

    [SerializeField]
    [Tooltip("The node size of the graph the dummy paths over")]
    private float _nodeSize = 1f;

    [SerializeField]
    [Tooltip("The erode iterations of the graph the dummy paths over")]
    private int _erodeIterations = 1;

    [SerializeField]
    [Tooltip("The layers that block the dummy's graph")]
    private int _graphLayerMask = -1;

    [SerializeField]
    [Tooltip("The abilities the dummy fights with (it has no player to equip it), registered on the server in order")]
    private AbilityType[] _abilities = new AbilityType[0];

    private BehaviorTree _behaviorTree;
    private GridGraph _graph;

    /// <summary>
    /// Raised with the state the behavior tree resolved.
    /// </summary>
    public event Action<int> StateResolved;

    public GridGraph Graph
    {
        get
        {
            if (_graph == null && MonoSingleton<InfluenceMapManager>.instance != null)
            {
                _graph = MonoSingleton<InfluenceMapManager>.instance.GetGraph(_nodeSize, _erodeIterations, _graphLayerMask, NumNeighbours.Eight, false);
            }

            return _graph;
        }
    }

    private BehaviorTree Tree
    {
        get
        {
            if (_behaviorTree == null)
            {
                _behaviorTree = GetComponent<BehaviorTree>();
            }

            return _behaviorTree;
        }
    }

    // Before the tree's tasks wake (they read the abilities), as a bot's are registered before its tree starts.
    private void Awake()
    {
        if (!UnityEngine.Networking.NetworkServer.active)
        {
            return;
        }

        var unit = GetComponent<BaseUnit>();
        foreach (var ability in _abilities)
        {
            unit.Abilities.RegisterAbility(ability, 1);
        }

        unit.Abilities.SetAbilityCount(unit.Abilities.Abilities.Count);
        unit.Abilities.MarkAllAbilitiesRegistered();
    }

    public void SetBehaviorState(BotBehavior behavior)
    {
        SetBehaviorState((int)behavior);
    }

    public void SetBehaviorState(int state)
    {
        Tree.SetVariable(StateVariable, (SharedInt)state);
    }

    public void SetTarget(Vector3 targetPosition)
    {
        Tree.SetVariable(TargetVariable, (SharedVector3)targetPosition);
    }

    /// <summary>
    /// Attack the damageable until its life ratio falls to <paramref name="targetHealth"/>.
    /// </summary>
    public void SetAttackTarget(Damageable targetDamageable, float targetHealth)
    {
        Tree.SetVariable(DamageableVariable, (SharedDamageable)targetDamageable);
        Tree.SetVariable(MinLifePercentageVariable, (SharedFloat)targetHealth);
    }

    public void SetFollowTarget(GameObject followTarget, float minimumDistance)
    {
        Tree.SetVariable(FollowTargetVariable, (SharedGameObject)followTarget);
        Tree.SetVariable(MinDistanceVariable, (SharedFloat)minimumDistance);
    }

    /// <summary>
    /// Called by the behavior tree when it resolved a state.
    /// </summary>
    public void TriggerStateResolved(int state)
    {
        if (StateResolved != null)
        {
            StateResolved(state);
        }
    }
}
