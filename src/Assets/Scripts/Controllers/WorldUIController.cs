/*
 * Draws world-space UI around one unit: a ring beneath it and one arrow per tracked target, each
 * arrow turned toward its target every frame. BindToLocalUnit creates the player ring and hooks
 * the unit's death and health-state events; BindToFriend creates a friend ring instead. For a
 * non-monster unit with arrows enabled, BindToLocalUnit also tracks every live monster and each
 * monster that later joins. _targetTransforms and _arrowIndicators are parallel lists, so arrow i
 * points at target i, and removals must drop the same index from both. A burrowing monster loses
 * its arrow until it surfaces, and the unit's death tears down the ring and arrows and removes
 * this component.
 */
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.UI.World;
using Assets.Scripts.Utils;
using UI.World;
using CobraNewtonsoft.Json;
using Types;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class WorldUIController : MonoBehaviour
{
    #region --Variables--

    /// <summary>
    /// Extra lift added to _height when placing a ring: a height of 1.0 puts the ring 1.2 above the
    /// unit's origin.
    /// </summary>
    private const float WORLD_UI_OFFSET = 0.2f;

    [SerializeField]
    [Tooltip("The player World UI ring prefab")]
    private RingIndicator _ringPrefab;

    [Tooltip("The friend World UI ring prefab")]
    [SerializeField]
    private FriendRingIndicator _friendRingPrefab;

    [SerializeField]
    [Tooltip("The target UI arrow prefab")]
    private ArrowIndicatorUi _arrowPrefab;

    [JsonProperty]
    [Tooltip("The desired radius of the World UI ring")]
    [SerializeField]
    private float _radius;

    [JsonProperty]
    [Tooltip("The height at which the World UI ring should be located")]
    [SerializeField]
    private float _height;

    private RingIndicator _ringIndicator;

    /// <summary>
    /// Targets in arrow order; index i here pairs with index i in _arrowIndicators.
    /// </summary>
    private List<Transform> _targetTransforms;

    /// <summary>
    /// Arrows are created lazily in LateUpdate, so this list can be shorter than _targetTransforms
    /// but never out of order with it.
    /// </summary>
    private List<Transform> _arrowIndicators;

    private Quaternion _ringRotation;

    /// <summary>
    /// _isRegisteredMonster marks a controller that subscribed to monster events; TryRemoveMonster
    /// and OnDestroy check it before touching those subscriptions.
    /// </summary>
    private bool _isRegisteredMonster;
    private bool _isRegisteredDefense;

    [Tooltip("Arrow indicator scale factor")]
    [SerializeField]
    private float _arrowIndicatorScale = 3.0f;

    #endregion // --Variables--

    #region Public Properties

    public float Height
    {
        get { return _height; }
    }

    #endregion

    #region --Unity System Calls--

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0f, 1f, 0f, 0.25f);
        // The sphere's center is raised by _height plus _radius, so its bottom rests at _height.
        Gizmos.DrawSphere(transform.position + UnityEngine.Vector3.up * (_height + _radius), _radius);
    }

    private void Awake()
    {
        _targetTransforms = new List<Transform>();
        _arrowIndicators = new List<Transform>();
    }

    #endregion // --Unity System Calls--

    #region --Public Functions--

    public void BindToFriend(BaseUnit unit, InSessionFriendType type)
    {
        // Monster units never get a friend ring.
        if (unit == null || _friendRingPrefab == null || unit.Type.IsMonsterUnitType())
        {
            return;
        }

        var ring = Instantiate(_friendRingPrefab);
        ring.BindToFriendType(type);
        _ringIndicator = ring;
        _ringIndicator.transform.SetParent(transform);
        // The position is set in world space after parenting, so the ring sits _height + 0.2 above
        // the unit.
        _ringIndicator.transform.position = Vector3.up * (_height + WORLD_UI_OFFSET) + transform.position;
        _ringIndicator.transform.localScale = Vector3.one * _radius;
    }

    public void AddTarget(Transform target)
    {
        // Null and already-tracked targets are ignored. A target without a Damageable is accepted;
        // one with a dead Damageable is not.
        if (target == null || _targetTransforms.Contains(target))
        {
            return;
        }

        var damageable = target.gameObject.GetComponent<Damageable>();

        if (damageable != null && !damageable.IsAlive)
        {
            return;
        }

        _targetTransforms.Add(target);
    }

    public void BindToLocalUnit(BaseUnit unit, bool createArrows = true)
    {
        if (unit == null)
        {
            return;
        }

        if (_ringPrefab != null)
        {
            _ringIndicator = Instantiate(_ringPrefab);
            _ringIndicator.transform.SetParent(transform);
            _ringIndicator.transform.position = Vector3.up * (_height + WORLD_UI_OFFSET) + transform.position;
            _ringIndicator.transform.localScale = Vector3.one * _radius;
        }

        // These handlers drive the ring's flash and the teardown on death.
        unit.Damageable.Died += OnUnitDied;
        unit.UnitHealthStateManager.UnitHealthStateChanged += OnUnitHealthStateChanged;

        //Prevent loop back on monsters registering others
        if (unit.Type.IsMonsterUnitType())
        {
            _isRegisteredDefense = true;
        }
        else if(createArrows)
        {
            _isRegisteredMonster = true;
            // Monsters already present are added now, and later arrivals come through
            // MonsterJoinedClient; TryObserveMonster skips dead or already-tracked ones.
            foreach (BaseUnit monsterUnit in UnitManager.MonsterUnits)
            {
                TryObserveMonster(monsterUnit as BaseMonster);
            }

            BaseMonster.MonsterJoinedClient += OnMonsterSpawned;
        }
    }

    #endregion // --Public Functions--

    #region --Private Functions--

    private void OnUnitHealthStateChanged(Units.UnitHealthStateData unitHealthStateData)
    {
        if (_ringIndicator == null)
        {
            return;
        }

        // Only the Critical state flashes the ring; every other state stops it.
        if (unitHealthStateData.UnitHealthStateType == UnitHealthStateType.Critical)
        {
            _ringIndicator.Flash();
        }
        else
        {
            _ringIndicator.Stop();
        }
    }

    private void OnUnitDied(Damageable damageable)
    {
        if (_ringIndicator != null)
        {
            _ringIndicator.Stop();
        }

        TryDestroyIndicators();
        // Destroys only this component; the unit's GameObject stays.
        Destroy(this);
    }

    private void TryDestroyIndicators()
    {
        if (_ringIndicator != null &&
            _ringIndicator.gameObject != null)
        {
            Destroy(_ringIndicator.gameObject);
        }

        // Walking backwards lets RemoveAt run without shifting entries not yet visited.
        for (var i = _arrowIndicators.Count - 1; i >= 0; i--)
        {
            var target = _arrowIndicators[i];
            _arrowIndicators.RemoveAt(i);
            if (target == null)
            {
                continue;
            }
            Destroy(target.gameObject);
        }
    }

    private void TryObserveMonster(BaseMonster monster)
    {
        if (monster == null ||
            monster.Damageable == null ||
            !monster.Damageable.IsAlive)
        {
            return;
        }

        var transform1 = monster.transform;

        // Stops a monster from being added twice, for example when it unburrows while already
        // tracked.
        if (_targetTransforms.Contains(transform1))
        {
            return;
        }

        _targetTransforms.Add(monster.transform);
        // Removing before adding keeps a single burrow subscription however often the monster is
        // observed. Died is added here and removed again in TryRemoveMonster, so burrow cycles
        // stay balanced.
        monster.BurrowedStateChanged -= MonsterOnBurrowedStateChanged;
        monster.BurrowedStateChanged += MonsterOnBurrowedStateChanged;
        monster.Damageable.Died += OnMonsterDied;
    }

    private void MonsterOnBurrowedStateChanged(BaseMonster monster, bool isBurrowed)
    {
        if (isBurrowed)
        {
            // A burrowed monster loses both its target entry and its arrow until it surfaces.
            TryRemoveMonster(monster);
        }
        else
        {
            TryObserveMonster(monster);
        }
    }

    private void TryRemoveMonster(BaseMonster monster)
    {
        // Only controllers that observe monsters hold these subscriptions and entries.
        if (monster == null || !_isRegisteredMonster)
        {
            return;
        }

        monster.Damageable.Died -= OnMonsterDied;
        // IndexOf returns -1 when the monster is not tracked, and RemoveTargetAtIndex ignores that
        // value.
        int index = _targetTransforms.IndexOf(monster.transform);
        RemoveTargetAtIndex(index);
    }

    private void OnMonsterDied(Damageable damageable)
    {
        // Deaths of units that are not BaseMonster are ignored.
        var baseUnit = damageable.BaseUnit as BaseMonster;

        if (baseUnit == null)
        {
            return;
        }

        TryRemoveMonster(baseUnit);
    }

    private void RemoveTargetAtIndex(int index)
    {
        //not in list
        if (index == -1 || index >= _targetTransforms.Count)
        {
            return;
        }

        _targetTransforms.RemoveAt(index);

        // The target at this index may not have an arrow yet. Removing the same index from both
        // lists keeps the later pairs aligned.
        if (_arrowIndicators.Count <= index)
        {
            return;
        }

        if (_arrowIndicators[index] != null)
        {
            Destroy(_arrowIndicators[index].gameObject);
        }

        _arrowIndicators.RemoveAt(index);
    }

    private void OnMonsterSpawned(BaseMonster monster)
    {
        TryObserveMonster(monster);
    }

    private Transform GetOrCreateIndicator(int index)
    {
        if (_arrowPrefab == null)
        {
            Debug.LogWarning("Unable to GetOrCreateIndicator becuase ArrowPrefab is null");
            return null;
        }

        // Reuses the existing arrow for this target slot.
        if (index < _arrowIndicators.Count)
        {
            return _arrowIndicators[index];
        }

        // The arrow is appended, so it lands at index when index equals the current count.
        // LateUpdate's ascending walk over the targets keeps that true.
        var indicator = Instantiate(_arrowPrefab);
        _arrowIndicators.Add(indicator.transform);
        _arrowIndicators[index].SetParent(transform);
        // The arrow starts at the ring's local position, so both share a center.
        _arrowIndicators[index].localPosition = _ringIndicator.transform.localPosition;

        // Half the gap between the ring's scale (set to _radius) and the arrow's scale. For
        // example, radius 10 and arrow scale 3 give an offset of 3.5.
        var indicatorOffsetPeriphery = (_ringIndicator.transform.localScale.z - _arrowIndicatorScale) / 2;

        indicator.Setup(Vector3Util.One * _arrowIndicatorScale, indicatorOffsetPeriphery);

        return _arrowIndicators[index];
    }

    #endregion // --Private Functions--

    #region --Unity Lifecycle--

    private void LateUpdate()
    {
        if (_ringIndicator != null)
        {
            // A fixed world rotation is reapplied every frame, so the ring does not turn with its
            // parent unit.
            _ringIndicator.transform.rotation = Quaternion.Euler(270f, 0, 0);
        }
        for (var i = 0; i < _targetTransforms.Count; i++)
        {
            var enemy = _targetTransforms[i];

            // A destroyed target is removed along with its arrow, and i is stepped back so the
            // next target, now at this index, is not skipped.
            if (enemy == null)
            {
                RemoveTargetAtIndex(i);
                i--;
                continue;
            }

            var uiIndicator = GetOrCreateIndicator(i);

            if (uiIndicator == null)
            {
                continue;
            }

            var direction = (enemy.position - transform.position);
            // Flattening to the ground plane makes arrows turn only about the vertical axis. A
            // target straight above or below gives a zero vector, which is skipped.
            direction.y = 0;
            if (!direction.Equals(UnityEngine.Vector3.zero))
            {
                uiIndicator.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
        }
    }


    private void OnDestroy()
    {
        // Skips event cleanup when the game is not in play mode.
        if (!SceneUtil.IsPlaying)
        {
            return;
        }

        // Only monster-observing controllers subscribed to these events.
        if (_isRegisteredMonster)
        {
            foreach (var target in _targetTransforms)
            {
                if (target == null)
                {
                    continue;
                }

                target.GetComponent<BaseMonster>().Damageable.Died -= OnMonsterDied;
            }

            BaseMonster.MonsterJoinedClient -= OnMonsterSpawned;
        }
    }

    #endregion
}
