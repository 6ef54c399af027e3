using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.AI.Influence_Maps;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Pathfinding;
using UnityEngine;

using Debug = UnityEngine.Debug;

/// <summary>
/// This class helps with generating new AstarPaths along with AstarInfluenceMaps, and generating influence maps when the terrain bounds have been set.
/// NOTE: Only applied to the server
/// </summary>
public class InfluenceMapManager : MonoSingleton<InfluenceMapManager>
{
    /// <summary>
    /// Raised after graphs are reloaded and their connection caches rebuilt.
    /// </summary>
    public event Action FullReset;

    private Bounds _bounds; // bounds for influence map scanning
    private Dictionary<GraphMetaData, GridGraph> _astarGrids; // the different resolution grid graphs that are available to be used

    private List<AstarInfluenceMap> _influenceMaps; // the influence maps that are used by the game

    private bool _isScanning;

    private void Start()
    {
        // Only the server listens for segment spawns, and the unsubscribe below uses the same
        // check so the pair stays matched.
        if (WelrenexNetworkManager.IsServer)
        {
            NetworkedSegmentManager.PostSegmentSpawnServer += OnPostSegmentSpawnServer;
        }
    }

    protected override void InternalOnDestroy()
    {
        if (WelrenexNetworkManager.IsServer)
        {
            NetworkedSegmentManager.PostSegmentSpawnServer -= OnPostSegmentSpawnServer;
        }

        // Dropping all listeners keeps a destroyed singleton from holding references to
        // subscribers.
        FullReset = null;
    }

    private void OnPostSegmentSpawnClient(string segmentName, Vector3 center, Vector3 extents)
    {
        var bounds = new Bounds(center, extents);
        SetupBounds(bounds);

        Clear();
        LoadBakedGraphs(segmentName, "CLIENT_");
        OnGraphLatePostScan(AstarPath.active);
    }

    private void OnPostSegmentSpawnServer()
    {
        // Order matters: old graphs leave AstarPath before the bake is imported, connection caches
        // are filled next, and FullReset fires last so listeners see finished graphs.
        Clear();
        LoadBakedGraphs(SegmentManager.CurrentSegmentName);
        OnGraphLatePostScan(AstarPath.active);
        FullReset.SafeInvoke(true);
    }

    public void Clear()
    {
        _influenceMaps.Clear();

        foreach (var grid in _astarGrids)
        {
            // Graphs are removed from AstarPath data as well, so a re-import does not leave the
            // previous segment's graphs alongside the new ones.
            AstarPath.active.data.RemoveGraph(grid.Value);
        }

        _astarGrids.Clear();
        PenaltyManager.Clear();
    }

    private void LoadBakedGraphs(string graphBakeName, string prefix = "")
    {
        if (_astarGrids == null)
        {
            Debug.LogError("No astargrids defined");
            _astarGrids = new Dictionary<GraphMetaData, GridGraph>();
        }

        GraphBake.ImportGraphs(prefix + graphBakeName);

        // Every graph in AstarPath data is walked, not only the imported ones; slots that are null
        // or not grid graphs are skipped.
        for (var i = 0; i < AstarPath.active.data.graphs.Length; i++)
        {
            var graph = AstarPath.active.data.graphs[i] as GridGraph;

            if (graph == null)
            {
                Debug.LogErrorFormat("Grid index {0} is null. Skipping", i);
                continue;
            }

            // The key comes from the baked graph's own settings, so a later request matches only
            // if node size, erode iterations, mask and neighbours are exactly equal. Two graphs
            // with the same settings share a key, and the later one wins.
            _astarGrids[new GraphMetaData(graph.nodeSize, graph.erodeIterations, graph.collision.mask, graph.neighbours)] = graph;
        }
    }

    private void MoveGraphsToCorrectPosition(float lastSegmentMiddlePositionX)
    {
        for (var i = 0; i < AstarPath.active.data.graphs.Length; i++)
        {
            ((GridGraph) AstarPath.active.data.graphs[i]).center = new Vector3(lastSegmentMiddlePositionX, 0f, 0f);
        }

        // Changing the center moves no nodes until the graphs are scanned again.
        AstarPath.active.Scan(null);
    }

    protected override void InternalInit()
    {
        _astarGrids = new Dictionary<GraphMetaData, GridGraph>();
        _influenceMaps = new List<AstarInfluenceMap>();
    }

    /// <summary>
    /// Updates all maps that are in the AstarInfluenceMap list
    /// </summary>
    public void Scan()
    {
        // A scan requested while one is running is dropped, not queued.
        if (_isScanning)
        {
            return;
        }

        _isScanning = true;
        StartCoroutine(InternalScan());
    }

    private IEnumerator InternalScan()
    {
        for (var mapIndex = 0; mapIndex < _influenceMaps.Count; mapIndex++)
        {
            if (_influenceMaps[mapIndex] == null)
            {
                continue;
            }

            _influenceMaps[mapIndex].Scan();

            // Yielding one frame between maps spreads the cost of scanning several maps over
            // several frames.
            if (mapIndex != _influenceMaps.Count - 1)
            {
                // don't yield after updating the last influence map
                yield return null;
            }
        }

        _isScanning = false;
    }

    public void Refresh(Bounds bounds)
    {
        foreach (var pair in _astarGrids)
        {
            var grid = pair.Value;
            var results = grid.GetNodesInRegion(bounds);

            if (results == null)
            {
                continue;
            }

            foreach (var graphNode in results)
            {
                // Nodes of a GridGraph are expected to be GridNodes.
                var gridNode = (GridNode) graphNode;
                
                RebuildNodeConnections(gridNode);
            }
        }
    }

    public void Refresh(List<Bounds> boundsList)
    {
        foreach (var pair in _astarGrids)
        {
            var grid = pair.Value;
            // Overlapping bounds can add a node more than once; rebuilding a node twice gives the
            // same result because its cache is cleared first.
            var updateNodesList = new List<GraphNode>();

            foreach (var bounds in boundsList)
            {
                var results = grid.GetNodesInRegion(bounds);

                if (results == null)
                {
                    continue;
                }

                foreach (var graphNode in results)
                {
                    updateNodesList.Add(graphNode);
                }
            }

            if (updateNodesList.Count == 0)
            {
                continue;
            }

            foreach (var graphNode in updateNodesList)
            {
                var gridNode = (GridNode) graphNode;

                RebuildNodeConnections(gridNode);
            }
        }
    }

    /// <summary>
    /// Creates a new game object with an AstarInfluenceMap that uses the graph desired : useful for views of different area sizes of the maps.
    /// Example: An area large map for an enemy that has a long range, vs a small range enemy.
    /// </summary>
    /// <remarks>
    /// Be careful creating too many maps because they have to get recalculated when scan is called.
    /// </remarks>
    /// <param name="nodeSize">The desired node size of the graph</param>
    /// <param name="erodeIterations">Erode radius of the influence maps. Equals to Math.Ceil((UnitRadius * 2) / nodeSize)</param>
    /// <param name="layerMask">The layermask used for the astar pathing. Used to determine obstacles and walkability.</param>
    /// <param name="mapName">The name of the influence map that's viewable in the unity editor</param>
    /// <returns>The newly created astar influence map</returns>
    public AstarInfluenceMap GetNewInfluenceMap(float nodeSize, int erodeIterations, int layerMask, string mapName = "Influence Map")
    {
        // Uses the default four neighbours, so only graphs keyed with four neighbours can match.
        var metaData = new GraphMetaData(nodeSize, erodeIterations, layerMask);

        return GetNewInfluenceMap(metaData, mapName);
    }

    /// <summary>
    /// Creates a new game object with an AstarInfluenceMap that uses the graph desired : useful for views of different area sizes of the maps.
    /// Example: An area large map for an enemy that has a long range, vs a small range enemy.
    /// </summary>
    /// <remarks>
    /// Be careful creating too many maps because they have to get recalculated when scan is called.
    /// </remarks>
    /// <param name="metaData">The metadata of the graph used. Contains the node size, erode iterations, and the layermask</param>
    /// <param name="mapName">The name of the influence map that's viewable in the unity editor</param>
    /// <returns>The newly created astar influence map</returns>
    private AstarInfluenceMap GetNewInfluenceMap(GraphMetaData metaData, string mapName = "Influence Map")
    {
        var graph = GetGraph(metaData);

        var influenceMapGameObject = new GameObject(mapName);
        influenceMapGameObject.transform.parent = transform;

        var influenceMap = influenceMapGameObject.AddComponent<AstarInfluenceMap>();

        influenceMap.Setup(graph);

        _influenceMaps.Add(influenceMap);

        return influenceMap;
    }

    /// <summary>
    /// Grabs a graph that has the properties
    /// </summary>
    /// <param name="nodeSize">The node size of the graph</param>
    /// <param name="erodeIterations">How many iterations the collision check will use. Used for influence mapping.</param>
    /// <param name="layerMask">The layermask used for collision checks</param>
    /// <returns>The astar grid graph</returns>
    public GridGraph GetGraph(float nodeSize, int erodeIterations, int layerMask, NumNeighbours connections = NumNeighbours.Four, bool noPrebake = false)
    {
        var metaData = new GraphMetaData(nodeSize, erodeIterations, layerMask, connections);

        return GetGraph(metaData, noPrebake);
    }

    private GridGraph GetGraph(GraphMetaData metaData, bool noPrebake = false)
    {
        GridGraph graph;

        // With noPrebake, BuildGraph is still called, but it keeps an existing graph with the same
        // key, and that graph is returned.
        if (noPrebake || !_astarGrids.TryGetValue(metaData, out graph))
        {
            if (!noPrebake)
            {
                Debug.LogWarningFormat("Graph {0} wasn't pre-baked. Generating.", metaData);
            }
            BuildGraph(_bounds, metaData);
            graph = _astarGrids[metaData];
        }

        return graph;
    }

    private void BuildGraph(Bounds bounds, GraphMetaData metaData)
    {
        _bounds = bounds;

        if (metaData == null)
        {
            Debug.Log("Graph meta data is missing");
            return;
        }

        if (_astarGrids.ContainsKey(metaData))
        {
            Debug.LogWarning("The Graph " + metaData + " already exists");
            return;
        }

        var grid = CreateGraph(metaData.LayerMask, metaData.ErodeIterations, metaData.Connections);
        var center = bounds.center;

        // Node counts are truncated: extents.x 50 with node size 3 gives (int)(100 / 3) = 33
        // nodes, covering 99 units.
        SetGraphSize(grid, center, (int)(bounds.extents.x * 2f / metaData.NodeSize), (int)(bounds.extents.z * 2f / metaData.NodeSize), metaData.NodeSize);

        AstarPath.OnLatePostScan += OnGraphLatePostScan;
        _astarGrids[metaData] = grid;
        // This rescans every graph in AstarPath, not only the new one.
        AstarPath.active.Scan(null);
    }

    private void OnGraphLatePostScan(AstarPath path)
    {
        foreach (var gridGraph in _astarGrids)
        {
            for (var i = 0; i < gridGraph.Value.nodes.Length; i++)
            {
                var node = gridGraph.Value.nodes[i];
                RebuildNodeConnections(node);
            }
        }
    }

    /// <summary>
    /// Only sizes and centers change here; nodes are not regenerated until a scan runs.
    /// </summary>
    public void RebuildAllGraphs(Bounds bounds)
    {
        SetupBounds(bounds);

        foreach (var gridGraph in _astarGrids)
        {
            SetGraphSize(gridGraph.Value, bounds.center, (int)(bounds.extents.x * 2f / gridGraph.Value.nodeSize), (int)(bounds.extents.z * 2f / gridGraph.Value.nodeSize), gridGraph.Value.nodeSize);
        }
    }

    public void SetupBounds(Bounds bounds)
    {
        _bounds = bounds;
    }


    /// <summary>
    /// Caches each node's current connections in connectedGridNodes. The cache is cleared first so
    /// links from an earlier scan don't remain. A capacity of 8 covers the most neighbours a grid
    /// node can have.
    /// </summary>
    private void RebuildNodeConnections(GridNode node)
    {
        if (node.connectedGridNodes == null)
        {
            node.connectedGridNodes = new DynamicArray<GridNode>(8);
        }

        var connections = node.connectedGridNodes;

        connections.Clear();

        node.GetConnections(graphNode =>
        {
            connections.Add((GridNode) graphNode);
        });
    }

    private void SetGraphSize(GridGraph graph, Vector3 center, int width, int depth, float nodeSize)
    {
        graph.center = center;
        graph.SetDimensions(width, depth, nodeSize);
    }

    /// <summary>
    /// The returned graph has no size yet; the caller must set its center and dimensions before
    /// scanning.
    /// </summary>
    private GridGraph CreateGraph(int collisionMask, int erodeIterations, NumNeighbours connections)
    {
        var data = AstarPath.active.data;
        var grid = data.AddGraph(typeof(GridGraph)) as GridGraph;

        grid.neighbours = connections;
        grid.maxClimb = 0;
        grid.maxSlope = 0;
        grid.erodeIterations = erodeIterations;
        var collision = grid.collision;

        collision.collisionCheck = true;
        collision.type = ColliderType.Ray;
        collision.height = 20;
        collision.collisionOffset = 0;
        collision.heightCheck = false;
        collision.mask = collisionMask;
        collision.thickRaycast = true;
        collision.thickRaycastDiameter = 1f;
        // No ground check is made, so a node is blocked only by the collision mask, not by missing
        // ground.
        collision.unwalkableWhenNoGround = false;
        return grid;
    }

    public void RemoveMap(AstarInfluenceMap map)
    {
        _influenceMaps.Remove(map);
    }

    /// <summary>
    /// Data structure used to reference influence maps
    /// </summary>
    private class GraphMetaData
    {
        public readonly float NodeSize; // the node size of the astar graph
        public readonly int ErodeIterations; // erode iterations of the astar graph (max radius of collision check)
        public readonly int LayerMask; // the layer mask used to determine the "walkability" of the astar graph
        public readonly NumNeighbours Connections;

        public GraphMetaData(float nodeSize, int erodeIteratios, int layerMask, NumNeighbours connections = NumNeighbours.Four)
        {
            NodeSize = nodeSize;
            ErodeIterations = erodeIteratios;
            LayerMask = layerMask;
            Connections = connections;
        }

        protected bool Equals(GraphMetaData other)
        {
            return NodeSize.Equals(other.NodeSize) && ErodeIterations == other.ErodeIterations && LayerMask == other.LayerMask && Connections == other.Connections;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Comparing exact types keeps a subclass from being equal to this type.
            if (obj.GetType() != GetType()) return false;
            return Equals((GraphMetaData) obj);
        }

        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing; 397 spreads each field across the hash.
            unchecked
            {
                var hashCode = NodeSize.GetHashCode();
                hashCode = (hashCode * 397) ^ ErodeIterations;
                hashCode = (hashCode * 397) ^ LayerMask;
                hashCode = (hashCode*397) ^ (int) Connections;
                return hashCode;
            }
        }

        public override string ToString()
        {
            // Connections is not printed, so two keys that differ only in neighbours log the same
            // text.
            return string.Format("nodesize: {0}, erodeIterations: {1}, layermask: {2}", NodeSize, ErodeIterations, LayerMask);
        }
    }
}
