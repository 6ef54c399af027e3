// Stand-in for the A* Pathfinding Project's AstarPath and Seeker components (the asset is not rebuilt):
// AstarPath.active is the scene's AstarPath (set on Awake) holding the graphs; Scan lays the grids out and raises
// OnLatePostScan; graph updates over bounds are queued and flushed (physics is plain, so nodes stay walkable).
// Seeker.StartPath answers at once (calling back before it returns): an A* search over the grid nodes nearest to
// start and end on the first scanned grid graph in the mask; with no such graph, a straight path of the two points.
// FunnelModifier is only added to and removed from the bots' objects: it keeps no state and leaves paths as found.
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    public static event OnScanDelegate OnLatePostScan;

    public AstarData data = new AstarData();
    readonly List<Bounds> m_queuedUpdates = new List<Bounds>();

    public NavGraph[] graphs => data.graphs;
    public bool IsAnyGraphUpdateQueued => m_queuedUpdates.Count > 0;

    void Awake() => active = this;

    void OnDestroy()
    {
        if (active == this) active = null;
    }

    public void Scan(NavGraph graphToScan = null)
    {
        if (graphToScan != null) graphToScan.ScanGraph();
        else foreach (var graph in data.graphs) graph?.ScanGraph();
        OnLatePostScan?.Invoke(this);
    }

    public void UpdateGraphs(Bounds bounds) => m_queuedUpdates.Add(bounds);
    public void QueueGraphUpdates() { }
    public void FlushGraphUpdates() => m_queuedUpdates.Clear();
    public void FlushWorkItems() => FlushGraphUpdates();
}

namespace Pathfinding
{
    public delegate void OnScanDelegate(AstarPath script);
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        public List<GraphNode> path = new List<GraphNode>();
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error;
    }

    public class Seeker : MonoBehaviour
    {
        public bool IsDone() => true;

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null, int graphMask = -1)
        {
            var p = new Path();
            var graph = FindGraph(graphMask);
            if (graph == null)
            {
                p.path.Add(new PathPointNode(start));
                p.path.Add(new PathPointNode(end));
            }
            else
            {
                var from = graph.GetNearestForce(start, NNConstraint.Default).node;
                var to = graph.GetNearestForce(end, NNConstraint.Default).node;
                if (from != null && to != null) Search(from, to, p.path);
                p.error = p.path.Count == 0;
            }
            if (!p.error)
            {
                p.vectorPath.Add(start);
                for (int i = 1; i < p.path.Count - 1; i++) p.vectorPath.Add((Vector3)p.path[i].position);
                p.vectorPath.Add(end);
            }
            callback?.Invoke(p);
            return p;
        }

        // A* over the nodes' connections; a step costs its length in Int3 units plus the entered node's penalty.
        static void Search(GraphNode from, GraphNode to, List<GraphNode> result)
        {
            var cost = new Dictionary<GraphNode, double> { [from] = 0 };
            var parent = new Dictionary<GraphNode, GraphNode>();
            var open = new PriorityQueue<GraphNode, double>();
            open.Enqueue(from, 0);
            while (open.TryDequeue(out var node, out _))
            {
                if (node == to)
                {
                    for (var n = to; n != null; n = parent.TryGetValue(n, out var up) ? up : null) result.Add(n);
                    result.Reverse();
                    return;
                }
                double baseCost = cost[node];
                node.GetConnections(next =>
                {
                    double c = baseCost + Distance(node, next) + next.Penalty;
                    if (cost.TryGetValue(next, out var known) && known <= c) return;
                    cost[next] = c;
                    parent[next] = node;
                    open.Enqueue(next, c + Distance(next, to));
                });
            }
        }

        static double Distance(GraphNode a, GraphNode b)
        {
            double dx = a.position.x - b.position.x, dy = a.position.y - b.position.y, dz = a.position.z - b.position.z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        static GridGraph FindGraph(int graphMask)
        {
            if (AstarPath.active == null) return null;
            foreach (var graph in AstarPath.active.data.graphs)
                if (graph is GridGraph g && g.graphIndex < 32 && (graphMask & (1 << (int)g.graphIndex)) != 0 && g.nodes != null && g.nodes.Length > 0)
                    return g;
            return null;
        }
    }

    public class FunnelModifier : MonoBehaviour
    {
    }
}
