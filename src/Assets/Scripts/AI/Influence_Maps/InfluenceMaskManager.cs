/*
 * Builds and caches per-cell influence grids over an A* grid graph for AI scoring. Each public
 * getter packs the graph, its node size, a mask type, an influence and an optional parameter into
 * a MaskMetaData key. GetMask creates an AstarInfluenceMask sized Width by Depth for a new key,
 * RefreshIfNecessary decides whether it is due for a rescan, and Scan dispatches on the type to a
 * Calculate method. That method writes cells from units, buildings, capture points, walkability or
 * random values and ends by calling Flush. The cache is created in InternalInit and emptied
 * whenever PostSegmentSpawnServer fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.AI.Utils;
using Assets.Scripts.Managers;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Pathfinding;
using UnityEngine;

namespace Assets.Scripts.AI.Influence_Maps
{
    public class InfluenceMaskManager : MonoSingleton<InfluenceMaskManager>
    {
        /// <summary>
        /// Keyed by value equality of MaskMetaData, so callers passing the same graph, type,
        /// influence and parameter share one mask instance. Any difference, even in influence
        /// alone, creates a separate mask. Callers get the cached object back, and later refreshes
        /// overwrite its contents in place.
        /// </summary>
        private Dictionary<MaskMetaData, AstarInfluenceMask> _influenceMasks;

        /// <summary>
        /// Seconds that must pass after a mask's last scan before it is scanned again; requests
        /// inside that window return the values from the previous scan.
        /// </summary>
        [Tooltip("Minimum time before a refresh is requested"), SerializeField, Range(0f, 1f)]
        private float _minRefreshTime = 0.2f;

        /// <summary>
        /// Paired with the unsubscribe in InternalOnDestroy so the static event does not keep
        /// calling a destroyed manager.
        /// </summary>
        private void Start()
        {
            NetworkedSegmentManager.PostSegmentSpawnServer += OnPostSegmentSpawnServer;
        }

        private void OnPostSegmentSpawnServer()
        {
            // Drops every cached mask, so the next request for any key allocates a new mask rather
            // than reusing values computed before the segment spawn.
            _influenceMasks.Clear();
        }

        /// <summary>
        /// Computes a Range influence mask (the area of effect where an influencer is most important)
        /// </summary>
        /// <param name="graph">Graph size that the mask will have</param>
        /// <param name="influence">Influence of the mask (multiplied by the influence value)</param>
        /// <param name="range">Range of the mask</param>
        public AstarInfluenceMask GetRangeMask(GridGraph graph, float influence, float range)
        {
            // The range is in world units; the Calculate methods turn it into a grid radius of
            // floor(range / nodeSize) - 1 cells.
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.Range, influence, range);
            return GetMask(maskMetaData);
        }

        /// <summary>
        /// Same as the range mask but drawn with reversed set, so each circle is strongest at the
        /// monster's cell and fades to zero at the radius.
        /// </summary>
        public AstarInfluenceMask GetRangeReversedMask(GridGraph graph, float influence, float range)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.RangeReversed, influence, range);
            return GetMask(maskMetaData);
        }

        /// <summary>
        /// Uses GetAllMonsters rather than GetAllMonstersAndMinions, so only the monsters
        /// themselves get a circle.
        /// </summary>
        public AstarInfluenceMask GetAerialRangeMask(
            GridGraph graph, 
            float influence, 
            float range)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.AerialRange, influence, range);
            return GetMask(maskMetaData);
        }

        public AstarInfluenceMask GetAerialRangeReversedMask(GridGraph graph, float influence, float range)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.AerialRangeReversed, influence, range);
            return GetMask(maskMetaData);
        }

        /// <summary>
        /// Scales each monster's circle by its missing health and by how far right its cell lies,
        /// and also draws circles for its living minions.
        /// </summary>
        public AstarInfluenceMask GetRangeOffsetByHpAndXMask(GridGraph graph, float influence, float range)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.RangeOffsetByHpAndX, influence, range);
            return GetMask(maskMetaData);
        }

        /// <summary>
        /// Same scaling as GetRangeOffsetByHpAndXMask, but minions are not drawn.
        /// </summary>
        public AstarInfluenceMask GetAerialRangeOffsetByHpAndXMask(GridGraph graph, float influence, float range)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.AerialRangeOffsetByHpAndX, influence, range);
            return GetMask(maskMetaData);
        }

        /// <summary>
        /// Draws a circle around every living army unit whose type is not an air type.
        /// </summary>
        public AstarInfluenceMask GetGroundArmyUnitsRangeMask(GridGraph graph, float influence, float range)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.ArmyGroundUnitsRange, influence, range);
            return GetMask(maskMetaData);
        }

        /// <summary>
        /// The range becomes the shadow-casting radius in cells; it is stored as a float and cast
        /// back to int in CalculateLineOfSight.
        /// </summary>
        public AstarInfluenceMask GetLineOfFireMask(GridGraph graph, float influence, int range)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.LineOfFire, influence, range);
            return GetMask(maskMetaData);
        }

        /// <summary>
        /// Noise masks are computed only once per key; see RefreshIfNecessary.
        /// </summary>
        public AstarInfluenceMask GetNoiseMask(GridGraph graph, float influence, int seed)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.Noise, influence, seed);
            return GetMask(maskMetaData);
        }

        /// <summary>
        /// Each living army unit marks only its nearest walkable cell.
        /// </summary>
        public AstarInfluenceMask GetArmyUnitsPositionMask(GridGraph graph, float influence)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.ArmyUnitsPosition, influence);
            return GetMask(maskMetaData);
        }

        public AstarInfluenceMask GetHealthBuildingsPositionMask(GridGraph graph, float influence)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.HealthBuildingsPosition, influence);
            return GetMask(maskMetaData);
        }

        public AstarInfluenceMask GetBuildingWithDestructionValueRangeMask(GridGraph graph, float influence)
        {
            // The fixed parameter of 10 world units gives a radius of floor(10 / nodeSize) - 1
            // cells, e.g. 9 cells when nodeSize is 1.
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.BuildingsWithDestructionValueRange, influence, 10f);
            return GetMask(maskMetaData);
        }

        public AstarInfluenceMask GetDefensePointPositionMask(GridGraph graph, float influence)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.DefensePointPosition, influence);
            return GetMask(maskMetaData);
        }

        public AstarInfluenceMask GetCapturePointPositionMask(GridGraph graph, float influence)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.CapturePointPosition, influence);
            return GetMask(maskMetaData);
        }

        public AstarInfluenceMask GetMonsterPositionMask(GridGraph graph, float influence)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.MonsterPositions, influence);
            return GetMask(maskMetaData);
        }

        public AstarInfluenceMask GetMonsterPositionOffsetByHpMask(GridGraph graph, float influence)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.MonsterPositionsOffsetByHp, influence);
            return GetMask(maskMetaData);
        }

        public AstarInfluenceMask GetHumveePositionMask(GridGraph graph, float influence)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.HumveePositions, influence);
            return GetMask(maskMetaData);
        }

        public AstarInfluenceMask GetUnwalkableMask(GridGraph graph, float influence)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.Unwalkable, influence);
            return GetMask(maskMetaData);
        }

        /// <summary>
        /// Computed only once per key, because the result depends only on the grid width.
        /// </summary>
        public AstarInfluenceMask GetDistanceOnXAxisMask(GridGraph graph, float influence)
        {
            MaskMetaData maskMetaData = new MaskMetaData(graph, graph.nodeSize, MaskType.DistanceOnXAxis, influence);
            return GetMask(maskMetaData);
        }

        /// <summary>
        /// Returns the cached mask for this key, creating it on first use and rescanning it first
        /// when the refresh rules allow.
        /// </summary>
        private AstarInfluenceMask GetMask(MaskMetaData maskMetaData)
        {
            if (!_influenceMasks.ContainsKey(maskMetaData))
            {
                // The mask is sized from the graph's Width and Depth, so cell i corresponds to
                // grid column i % Width and row i / Width.
                _influenceMasks[maskMetaData] = new AstarInfluenceMask(maskMetaData.Graph.Width, maskMetaData.Graph.Depth);
            }

            // use a min time before refreshing. Avoid computing the same thing over and over with different metadata
            RefreshIfNecessary(maskMetaData);

            return _influenceMasks[maskMetaData];
        }

        private void RefreshIfNecessary(MaskMetaData maskMetaData)
        {
            // Example: LastRefresh 5.0 and _minRefreshTime 0.2 means every request before
            // Time.time 5.2 returns the previous values.
            if (Time.time < _influenceMasks[maskMetaData].LastRefresh + _minRefreshTime)
            {
                return;
            }
            // A nonzero LastRefresh marks these two types as already computed, so they stay fixed
            // after their first scan.
            if (maskMetaData.Type == MaskType.Noise || maskMetaData.Type == MaskType.DistanceOnXAxis)
            {
                // refresh only once, then reuse cached version
                if (_influenceMasks[maskMetaData].LastRefresh != 0)
                {
                    return;
                }
            }

            // The timestamp is written before Scan runs, so even a scan that throws for an
            // unhandled type is not retried until the window has passed.
            _influenceMasks[maskMetaData].LastRefresh = Time.time;
            Scan(maskMetaData);
        }

        protected override void InternalInit()
        {
            // Every getter relies on this dictionary, so it must exist before the first mask is
            // requested.
            _influenceMasks = new Dictionary<MaskMetaData, AstarInfluenceMask>();
        }

        protected override void InternalOnDestroy()
        {
            NetworkedSegmentManager.PostSegmentSpawnServer -= OnPostSegmentSpawnServer;
        }

        private void Scan(MaskMetaData maskMetaData)
        {
            if (!_influenceMasks.ContainsKey(maskMetaData))
            {
                Debug.LogWarningFormat("Mask with metadata {0} not found", maskMetaData);
                return;
            }

            // Each mask type maps to one Calculate method; the reversed variants reuse the same
            // method with reversed set to true, and an unlisted type throws ArgumentException.
            switch (maskMetaData.Type)
            {
                case MaskType.Range:
                    CalculateRange(maskMetaData);
                    break;
                case MaskType.RangeReversed:
                    CalculateRange(maskMetaData, true);
                    break;
                case MaskType.LineOfFire:
                    CalculateLineOfSight(maskMetaData);
                    break;
                case MaskType.RangeOffsetByHpAndX:
                    CalculateRangeOffsetByHpAndX(maskMetaData);
                    break;
                case MaskType.Noise:
                    CalculateNoise(maskMetaData);
                    break;
                case MaskType.ArmyGroundUnitsRange:
                    CalculateArmyGroundUnitsRange(maskMetaData);
                    break;
                case MaskType.ArmyUnitsPosition:
                    CalculateArmyUnitsPosition(maskMetaData);
                    break;
                case MaskType.HealthBuildingsPosition:
                    CalculateHealthBuildingsPosition(maskMetaData);
                    break;
                case MaskType.BuildingsWithDestructionValueRange:
                    CalculateBuildingsWithDestructionValueRange(maskMetaData);
                    break;
                case MaskType.DefensePointPosition:
                    CalculateDefensePointPosition(maskMetaData);
                    break;
                case MaskType.CapturePointPosition:
                    CalculateCapturePointPosition(maskMetaData);
                    break;
                case MaskType.Unwalkable:
                    CalculateUnwalkable(maskMetaData);
                    break;
                case MaskType.AerialRange:
                    CalculateAerialRange(maskMetaData);
                    break;
                case MaskType.AerialRangeReversed:
                    CalculateAerialRange(maskMetaData, true);
                    break;
                case MaskType.AerialRangeOffsetByHpAndX:
                    CalculateAerialRangeOffsetByHpAndX(maskMetaData);
                    break;
                case MaskType.MonsterPositions:
                    CalculateMonsterPositions(maskMetaData);
                    break;
                case MaskType.MonsterPositionsOffsetByHp:
                    CalculateMonsterPositionsOffsetByHp(maskMetaData);
                    break;
                case MaskType.DistanceOnXAxis:
                    CalculateDistanceOnXAxis(maskMetaData);
                    break;
                case MaskType.HumveePositions:
                    CalculateHumveePositions(maskMetaData);
                    break;

                default:
                    throw new ArgumentException(string.Format("Mask type {0} can't be handled", maskMetaData.Type));
            }
        }

        private void CalculateDistanceOnXAxis(MaskMetaData maskMetaData)
        {
            AstarInfluenceMask mask = _influenceMasks[maskMetaData];

            // Example with Width 4: i = 0 gives currentX 1 and 0.25 × influence; i = 3 gives full
            // influence; i = 4 starts the next row at 0.25 again. No column is ever zero.
            for (int i = 0; i < mask.Depth * mask.Width; i++)
            {
                // increasing influence depending on the x value (from left to right)
                float currentX = i % mask.Width + 1;
                mask[i] = (currentX / mask.Width) * maskMetaData.Influence;
            }

            mask.Flush();
        }

        private void CalculateUnwalkable(MaskMetaData maskMetaData)
        {
            AstarInfluenceMask mask = _influenceMasks[maskMetaData];

            // Walks the graph's node array, assuming its indices line up with the mask's row-major
            // cells; walkable nodes get 0 and blocked nodes get the full influence.
            int nodeCount = maskMetaData.Graph.nodes.Length;
            for (int i = 0; i < nodeCount; i++)
            {
                mask[i] = maskMetaData.Graph.nodes[i].Walkable ? 0f : maskMetaData.Influence;
            }

            mask.Flush();
        }

        private void CalculateBuildingsWithDestructionValueRange(MaskMetaData maskMetaData)
        {
            // Draws a falloff circle around each living building in the manager's
            // destruction-value list.
            CalculateBuildingsWithDestructionValueRange(maskMetaData, NetworkedBuildingManager.Instance.BuildingsWithDestructionValue);
        }

        private void CalculateDefensePointPosition(MaskMetaData maskMetaData)
        {
            CalculateBuildingPosition(maskMetaData, NetworkedBuildingManager.Instance.DefensePoints);
        }

        private void CalculateHealthBuildingsPosition(MaskMetaData maskMetaData)
        {
            CalculateBuildingPosition(maskMetaData, NetworkedBuildingManager.Instance.HealthBuildings);
        }

        private void CalculateCapturePointPosition(MaskMetaData maskMetaData)
        {
            AstarInfluenceMask mask = _influenceMasks[maskMetaData];
            // Captured points are skipped; each remaining point marks its nearest walkable cell
            // with the full influence.
            for (int index = CapturePointManager.instance.CapturePoints.Count - 1; index >= 0; index--)
            {
                var capturePoint = CapturePointManager.instance.CapturePoints[index];
                if (capturePoint.IsCaptured) continue;

                GridNode node = AiTools.GetNearestWalkable(maskMetaData.Graph, capturePoint.transform.position).node as GridNode;
                // A point with no nearest walkable node ends the whole scan here, before Flush is
                // reached.
                if (node == null)
                {
                    return;
                }

                mask[node.NodeInGridIndex] = maskMetaData.Influence;
            }

            mask.Flush();
        }


        /// <summary>
        /// Buildings without a Damageable or that are no longer alive are skipped. With
        /// withDestructionValue, each building draws a circle; otherwise it marks a single cell.
        /// </summary>
        private void CalculateBuildingPosition(MaskMetaData maskMetaData, List<Building> buildings, bool withDestructionValue = false)
        {
            AstarInfluenceMask mask = _influenceMasks[maskMetaData];

            for (int index = buildings.Count - 1; index >= 0; index--)
            {
                var damageable = buildings[index].GetComponent<Damageable>();

                if (damageable == null || !damageable.IsAlive) continue;

                Vector3 position = buildings[index].transform.position;
                GridNode node = AiTools.GetNearestWalkable(maskMetaData.Graph, position).node as GridNode;
                if (node == null)
                {
                    return;
                }

                if (withDestructionValue)
                {
                    // Example: Parameter 10 and NodeSize 2 give floor(5) - 1 = 4 cells.
                    int gridRadius = Mathf.FloorToInt(maskMetaData.Parameter / maskMetaData.NodeSize) - 1;

                    // The logarithm raises influence for high destruction value and low remaining
                    // life, but Max keeps it at least at the base influence. Example: influence 1,
                    // destruction value 10, life 100 gives ln(5) ≈ 1.61; life 1000 gives ln(0.5) <
                    // 0, so 1 is used.
                    float buildingInfluence = Mathf.Max(maskMetaData.Influence, Mathf.Log(maskMetaData.Influence * 50f * buildings[index].DestructionValue / damageable.CurrentLife));

                    // reversed is true here, so the value peaks at the building's cell and falls
                    // to zero at the radius.
                    DrawRangeOnGraph(mask, node, gridRadius, buildingInfluence, true);
                }
                else
                {
                    mask[node.NodeInGridIndex] = maskMetaData.Influence;
                }
            }

            mask.Flush();
        }

        private void CalculateBuildingsWithDestructionValueRange(MaskMetaData maskMetaData, List<Building> buildings)
        {
            CalculateBuildingPosition(maskMetaData, buildings, true);
        }

        private void CalculateUnitPositions(MaskMetaData maskMetaData, List<BaseUnit> units, bool hpOffset = false, float minBaseInfluence = 0.1f)
        {
            AstarInfluenceMask mask = _influenceMasks[maskMetaData];

            for (int index = units.Count - 1; index >= 0; index--)
            {
                if (units[index].Damageable == null || !units[index].Damageable.IsAlive) continue;

                GridNode node = AiTools.GetNearestWalkable(maskMetaData.Graph, units[index].transform.position).node as GridNode;
                if (node == null)
                {
                    return;
                }

                // With hpOffset, influence scales with missing health, clamped to at least
                // minBaseInfluence. Example: LifeRatio 0.25 gives 0.75 × influence, and a unit at
                // full health still gets 0.1 × influence.
                mask[node.NodeInGridIndex] = hpOffset ? maskMetaData.Influence * Mathf.Clamp(1f - units[index].Damageable.LifeRatio, minBaseInfluence, 1) : maskMetaData.Influence;
            }

            mask.Flush();
        }

        private void CalculateMonsterPositions(MaskMetaData maskMetaData)
        {
            CalculateUnitPositions(maskMetaData, UnitManager.MonsterUnits);
        }

        private void CalculateMonsterPositionsOffsetByHp(MaskMetaData maskMetaData)
        {
            CalculateUnitPositions(maskMetaData, UnitManager.MonsterUnits, true);
        }

        private void CalculateHumveePositions(MaskMetaData maskMetaData)
        {
            // Army units are filtered by type and then treated as Humvees; dead ones and ones
            // whose mount is not free are skipped.
            var humveeUnits = UnitManager.ArmyUnits.Where(x => x.Type == UnitType.Humvee);
            AstarInfluenceMask mask = _influenceMasks[maskMetaData];

            foreach (var humveeUnit in humveeUnits)
            {
                Humvee humvee = humveeUnit as Humvee;
                if (humvee.Damageable == null || !humvee.Damageable.IsAlive || !humvee.NetworkedMountableUnit.IsFree)
                {
                    continue;
                }
                
                GridNode node = AiTools.GetNearestWalkable(maskMetaData.Graph, humvee.transform.position).node as GridNode;
                if (node == null)
                {
                    return;
                }

                mask[node.NodeInGridIndex] = maskMetaData.Influence;
            }

            mask.Flush();
        }

        private void CalculateArmyUnitsPosition(MaskMetaData maskMetaData)
        {
            var armyUnits = UnitManager.ArmyUnits;
            AstarInfluenceMask mask = _influenceMasks[maskMetaData];

            // With no army units the method returns without calling Flush.
            if (armyUnits == null || armyUnits.Count == 0)
            {
                return;
            }

            for (var index = 0; index < armyUnits.Count; index++)
            {
                var value = armyUnits[index];

                // Null or destroyed entries and dead units are skipped, so they leave no mark.
                if (value == null || value.gameObject == null || !value.Damageable.IsAlive )
                {
                    continue;
                }

                GridNode node = AiTools.GetNearestWalkable(maskMetaData.Graph, value.transform.position).node as GridNode;
                if (node == null)
                {
                    return;
                }

                mask[node.NodeInGridIndex] = maskMetaData.Influence;
            }

            mask.Flush();
        }

        private void CalculateRange(MaskMetaData maskMetaData, bool reversed = false)
        {
            // Includes minions as well as monsters, and each one draws a circle that
            // CombineTileValue merges with any overlapping ones.
            List<BaseUnit> monsters = AiTools.GetAllMonstersAndMinions(MonsterSpawnManager.Instance.GetDeadOrAliveMonsters(true), true);
            AstarInfluenceMask mask = _influenceMasks[maskMetaData];

            for (int i = 0; i < monsters.Count; i++)
            {
                GridNode nearestNode = AiTools.GetNearestWalkable(maskMetaData.Graph, monsters[i].transform.position).node as GridNode;
                if (nearestNode == null)
                {
                    return;
                }

                // Example: Parameter 5 and NodeSize 1 give floor(5) - 1 = 4 cells. If Parameter is
                // smaller than NodeSize the radius is negative and DrawRangeOnGraph draws nothing.
                DrawRangeOnGraph(mask, nearestNode, Mathf.FloorToInt(maskMetaData.Parameter / maskMetaData.NodeSize) - 1, maskMetaData.Influence, reversed);
            }

            mask.Flush();
        }

        private void CalculateAerialRange(MaskMetaData maskMetaData, bool reversed = false)
        {
            List<BaseUnit> monsters = AiTools.GetAllMonsters(MonsterSpawnManager.Instance.GetDeadOrAliveMonsters(true), true);
            AstarInfluenceMask mask = _influenceMasks[maskMetaData];

            for (int i = 0; i < monsters.Count; i++)
            {
                GridNode nearestNode = AiTools.GetNearestWalkable(maskMetaData.Graph, monsters[i].transform.position).node as GridNode;
                if (nearestNode == null)
                {
                    return;
                }

                DrawRangeOnGraph(mask, nearestNode, Mathf.FloorToInt(maskMetaData.Parameter / maskMetaData.NodeSize) - 1, maskMetaData.Influence, reversed);
            }

            mask.Flush();
        }

        /// <summary>
        /// Units that are not BaseMonster are skipped, because the minion list is read from the
        /// parent.
        /// </summary>
        private void CalculateRangeOffsetByHpAndX(MaskMetaData maskMetaData, float minBaseInfluence = 0.1f)
        {
            List<BaseUnit> monsters = AiTools.GetAllMonsters(MonsterSpawnManager.Instance.GetDeadOrAliveMonsters(true), true);
            AstarInfluenceMask mask = _influenceMasks[maskMetaData];

            for (int i = 0; i < monsters.Count; i++)
            {
                BaseMonster parent = monsters[i] as BaseMonster;
                if (parent == null)
                {
                    continue;
                }

                var nearestNodeInfo = AiTools.GetNearestWalkable(maskMetaData.Graph, monsters[i].transform.position);
                var nearestNode = nearestNodeInfo.node as GridNode;
                if (nearestNode == null) return;
                
                // The column is 1-based, so offsetX runs from 1/Width at the left edge to 1 at the
                // right edge.
                float gridCurrentX = nearestNode.NodeInGridIndex % mask.Width + 1;
                float offsetX = gridCurrentX / mask.Width;
                // Both factors are clamped to [minBaseInfluence, 1]. Example: LifeRatio 0.5 in the
                // rightmost column gives 0.5 × influence; a full-health monster at the far left
                // gives 0.1 × 0.1 = 0.01 × influence.
                float offsettedInfluence = maskMetaData.Influence * Mathf.Clamp(1f - monsters[i].Damageable.LifeRatio, minBaseInfluence, 1) * Mathf.Clamp(offsetX, minBaseInfluence, 1);
                DrawRangeOnGraph(mask, nearestNode, Mathf.FloorToInt(maskMetaData.Parameter / maskMetaData.NodeSize) - 1, offsettedInfluence);
                // Living minions reuse their parent's scaled influence rather than their own
                // health and column.
                for (int index = parent.Minions.Count - 1; index >= 0; index--)
                {
                    if (parent.Minions[index].Damageable.IsAlive)
                    {
                        GridNode minionNearestNode = AiTools.GetNearestWalkable(maskMetaData.Graph, parent.Minions[index].transform.position).node as GridNode;
                        if (minionNearestNode == null)
                        {
                            return;
                        }

                        DrawRangeOnGraph(mask, minionNearestNode, Mathf.FloorToInt(maskMetaData.Parameter / maskMetaData.NodeSize) - 1, offsettedInfluence);
                    }
                }
            }

            mask.Flush();
        }

        private void CalculateAerialRangeOffsetByHpAndX(MaskMetaData maskMetaData, float minBaseInfluence = 0.1f)
        {
            List<BaseUnit> monsters = AiTools.GetAllMonsters(MonsterSpawnManager.Instance.GetDeadOrAliveMonsters(true), true);
            AstarInfluenceMask mask = _influenceMasks[maskMetaData];

            for (int i = 0; i < monsters.Count; i++)
            {
                BaseMonster parent = monsters[i] as BaseMonster;
                if (parent == null)
                {
                    continue;
                }

                GridNode nearestNode = AiTools.GetNearestWalkable(maskMetaData.Graph, monsters[i].transform.position).node as GridNode;
                if (nearestNode == null)
                {
                    return;
                }

                float gridCurrentX = nearestNode.NodeInGridIndex % mask.Width + 1;
                float offsetX = gridCurrentX / mask.Width;

                // Same health and column scaling as CalculateRangeOffsetByHpAndX, applied to the
                // monster alone.
                float offsettedInfluence = maskMetaData.Influence * Mathf.Clamp(1f - monsters[i].Damageable.LifeRatio, minBaseInfluence, 1) * Mathf.Clamp(offsetX, minBaseInfluence, 1);

                DrawRangeOnGraph(mask, nearestNode, Mathf.FloorToInt(maskMetaData.Parameter / maskMetaData.NodeSize) - 1, offsettedInfluence);
            }

            mask.Flush();
        }

        private void CalculateArmyGroundUnitsRange(MaskMetaData maskMetaData)
        {
            List<BaseUnit> units = UnitManager.ArmyUnits;
            AstarInfluenceMask mask = _influenceMasks[maskMetaData];

            if (units == null || units.Count == 0)
            {
                return;
            }

            for (int i = 0; i < units.Count; i++)
            {
                BaseUnit unit = units[i];

                // Null or destroyed units, air unit types and dead units are skipped, so only
                // living ground units draw circles.
                if (unit == null || unit.gameObject == null || unit.Type.IsAirUnitType() || !unit.Damageable.IsAlive)
                {
                    continue;
                }

                GridNode nearestNode = AiTools.GetNearestWalkable(maskMetaData.Graph, unit.transform.position).node as GridNode;
                if (nearestNode == null)
                {
                    return;
                }

                DrawRangeOnGraph(mask, nearestNode, Mathf.FloorToInt(maskMetaData.Parameter / maskMetaData.NodeSize) - 1, maskMetaData.Influence);
            }

            mask.Flush();
        }

        /// <summary>
        /// Loops over a square of 2 × radius cells per side, from center - radius up to center +
        /// radius - 1. Cells beyond the radius get 0 but are still passed to CombineTileValue. A
        /// radius of zero or less gives an empty loop.
        /// </summary>
        private void DrawRangeOnGraph(AstarInfluenceMask mask, GridNode gridNode, int radius, float influence, bool reversed = false)
        {
            int range = radius * 2;

            int gridX = gridNode.NodeInGridIndex % mask.Width;
            int gridZ = gridNode.NodeInGridIndex / mask.Width;
            int startZ = gridZ - radius;
            int startX = gridX - radius;

            for (var z = startZ; z < startZ + range; z++)
            {
                for (var x = startX; x < startX + range; x++)
                {
                    // Cells outside the grid are skipped, so circles near an edge are clipped
                    // rather than wrapped.
                    if (z < 0 || x < 0 || x >= mask.Width || z >= mask.Depth)
                    {
                        continue;
                    }

                    float distanceFromCenter = Mathf.Sqrt(Mathf.Pow(x - gridX, 2) + Mathf.Pow(z - gridZ, 2));
                    // Example with radius 4: a cell 2 cells away has ratio 0.5, and a cell 5 away
                    // has a negative ratio, so it gets 0.
                    float distanceRatio = 1 - (distanceFromCenter / radius);
                    // Not reversed, the value is distance / radius × influence, which is 0 at the
                    // center and grows outward. Reversed, it is the ratio × influence, which is
                    // full at the center and 0 at the radius. The flag passed to CombineTileValue
                    // is the opposite of reversed.
                    mask.CombineTileValue(x, z, distanceRatio < 0 ? 0 : (reversed ? distanceRatio : (1 - distanceRatio)) * influence, !reversed);
                }
            }
        }

        private void CalculateLineOfSight(MaskMetaData maskMetaData)
        {
            List<BaseUnit> enemyUnits = AiTools.GetAllMonstersAndMinions(MonsterSpawnManager.Instance.GetDeadOrAliveMonsters(true), true);
            AstarInfluenceMask mask = _influenceMasks[maskMetaData];

            for (var j = 0; j < enemyUnits.Count; j++)
            {
                // Unlike the other scans, a unit without a nearest walkable node is skipped rather
                // than ending the scan.
                GridNode nearestNode = AiTools.GetNearestWalkable(maskMetaData.Graph, enemyUnits[j].transform.position).node as GridNode;
                if (nearestNode == null)
                {
                    continue;
                }

                int gridX = nearestNode.NodeInGridIndex % mask.Width;
                int gridZ = nearestNode.NodeInGridIndex / mask.Width;

                // Unwalkable nodes block sight, looked up with the same row-major x + z × Width
                // indexing. Every cell visible within the radius is combined with the full
                // influence.
                LOSUtil.ComputeFieldOfViewWithShadowCasting(gridX, gridZ, (int) maskMetaData.Parameter, (x, z) => !maskMetaData.Graph.nodes[x + z * mask.Width].Walkable, (x, z) =>
                {
                    mask.CombineTileValue(x, z, maskMetaData.Influence, true);
                });
            }

            mask.Flush();
        }

        private void CalculateNoise(MaskMetaData maskMetaData)
        {
            AstarInfluenceMask mask = _influenceMasks[maskMetaData];

            for (int i = 0; i < mask.Depth * mask.Width; i++)
            {
                // Each cell gets a uniform random value between 0 and the influence.
                mask[i] = UnityEngine.Random.Range(0f, maskMetaData.Influence);
            }

            mask.Flush();
        }

        /// <summary>
        /// Cache key with value equality over all five fields. Floats are compared exactly, so 0.5
        /// and 0.5000001 yield separate masks.
        /// </summary>
        private class MaskMetaData
        {
            public readonly GridGraph Graph;
            public readonly float NodeSize;
            public readonly MaskType Type;
            public readonly float Influence;
            public readonly float Parameter;

            public MaskMetaData(GridGraph graph, float nodeSize, MaskType type, float influence = 0f, float parameter = 0f)
            {
                Graph = graph;
                NodeSize = nodeSize;
                Type = type;
                Influence = influence;
                Parameter = parameter;
            }

            protected bool Equals(MaskMetaData other)
            {
                // Field-by-field comparison; the graph is compared with object.Equals, so two
                // graph objects match only when they are equal to each other.
                return Equals(Graph, other.Graph) && NodeSize.Equals(other.NodeSize) && Type == other.Type && Influence.Equals(other.Influence) && Parameter.Equals(other.Parameter);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                // The exact type must match, so an instance of a derived type never equals a base
                // instance.
                if (obj.GetType() != this.GetType())
                {
                    return false;
                }
                return Equals((MaskMetaData)obj);
            }

            public override int GetHashCode()
            {
                // unchecked lets the repeated multiply by 397 wrap on overflow instead of
                // throwing. Every field used in Equals is folded in, so equal keys hash alike.
                unchecked
                {
                    var hashCode = (Graph != null ? Graph.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ NodeSize.GetHashCode();
                    hashCode = (hashCode * 397) ^ (int)Type;
                    hashCode = (hashCode * 397) ^ Influence.GetHashCode();
                    hashCode = (hashCode * 397) ^ Parameter.GetHashCode();
                    return hashCode;
                }
            }

            public override string ToString()
            {
                // Used in the Scan warning message.
                return string.Format("{0} mask with param {1}", Type, Influence);
            }
        }
    }
}
