// Stand-in for the A* Pathfinding Project's graphs (namespace Pathfinding; the asset is not rebuilt): a grid graph
// of width x depth nodes of nodeSize around center, built on Scan (a node is unwalkable under a collider of the
// collision mask, by its bounds),
// nearest-node and region queries; the graph list (AstarData) with add/remove and a JSON save/load of the graphs.
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using Pathfinding.Serialization;
using UnityEngine;

namespace Pathfinding
{
    public enum ColliderType { Sphere, Capsule, Ray }

    public class GraphCollision
    {
        public bool collisionCheck = true;
        public ColliderType type = ColliderType.Capsule;
        public float diameter = 1f;
        public float height = 2f;
        public float collisionOffset;
        public bool heightCheck = true;
        public LayerMask mask;
        public bool thickRaycast;
        public float thickRaycastDiameter = 1f;
        public bool unwalkableWhenNoGround = true;
    }

    public abstract class NavGraph
    {
        public uint graphIndex;
        internal abstract void ScanGraph();
    }

    public class GridGraph : NavGraph
    {
        public int width, depth;
        public float nodeSize = 1f;
        public Vector3 center;
        public NumNeighbours neighbours = NumNeighbours.Eight;
        public int erodeIterations;
        public float maxClimb = 0.4f;
        public float maxSlope = 90f;
        public GraphCollision collision = new GraphCollision();
        public GridNode[] nodes;

        public int Width => width;
        public int Depth => depth;

        public void SetDimensions(int width, int depth, float nodeSize)
        {
            this.width = width;
            this.depth = depth;
            this.nodeSize = nodeSize;
        }

        Vector3 Origin => new Vector3(center.x - width * nodeSize * 0.5f, center.y, center.z - depth * nodeSize * 0.5f);

        internal override void ScanGraph()
        {
            var origin = Origin;
            nodes = new GridNode[Math.Max(0, width) * Math.Max(0, depth)];
            // The colliders of the mask over the graph, read once for all its nodes.
            var obstacles = !collision.collisionCheck || collision.mask.value == 0 ? new Collider[0]
                : Physics.OverlapBox(center + Vector3.up * collision.height * 0.5f, new Vector3(width * nodeSize * 0.5f + 1f, collision.height * 0.5f + 1f, depth * nodeSize * 0.5f + 1f), Quaternion.identity, collision.mask);
            var areas = Array.ConvertAll(obstacles, c => c.bounds);
            for (int z = 0; z < depth; z++)
                for (int x = 0; x < width; x++)
                {
                    int i = z * width + x;
                    nodes[i] = new GridNode
                    {
                        m_graph = this,
                        NodeInGridIndex = i,
                        position = (Int3)new Vector3(origin.x + (x + 0.5f) * nodeSize, origin.y, origin.z + (z + 0.5f) * nodeSize),
                    };
                    nodes[i].Walkable = !Blocked((Vector3)nodes[i].position, areas);
                }
        }

        // Under a collider of the mask (its bounds) between the node and the check's height, or within the check's
        // sphere of it.
        bool Blocked(Vector3 position, Bounds[] areas)
        {
            var reach = collision.type == ColliderType.Ray ? 0f : collision.diameter * nodeSize * 0.5f;
            var bottom = position.y + collision.collisionOffset;
            return Array.Exists(areas, b => position.x >= b.min.x - reach && position.x <= b.max.x + reach
                && position.z >= b.min.z - reach && position.z <= b.max.z + reach && b.max.y > bottom + 0.01f && b.min.y < bottom + collision.height);
        }

        // The node under the position (clamped into the grid); if it doesn't suit the constraint, the nearest that does.
        public NNInfoInternal GetNearestForce(Vector3 position, NNConstraint constraint)
        {
            if (nodes == null || nodes.Length == 0) return new NNInfoInternal(null);
            var origin = Origin;
            int x = Mathf.Clamp(Mathf.FloorToInt((position.x - origin.x) / nodeSize), 0, width - 1);
            int z = Mathf.Clamp(Mathf.FloorToInt((position.z - origin.z) / nodeSize), 0, depth - 1);
            GridNode best = nodes[z * width + x];
            if (constraint != null && !constraint.Suitable(best))
            {
                best = null;
                float bestDistance = float.PositiveInfinity;
                foreach (var n in nodes)
                {
                    if (!constraint.Suitable(n)) continue;
                    float distance = ((Vector3)n.position - position).sqrMagnitude;
                    if (distance < bestDistance) { bestDistance = distance; best = n; }
                }
            }
            return new NNInfoInternal(best);
        }

        public List<GraphNode> GetNodesInRegion(Bounds bounds)
        {
            var result = new List<GraphNode>();
            if (nodes == null) return result;
            Vector3 min = bounds.min, max = bounds.max;
            foreach (var n in nodes)
            {
                var p = (Vector3)n.position;
                if (p.x >= min.x && p.x <= max.x && p.z >= min.z && p.z <= max.z) result.Add(n);
            }
            return result;
        }
    }

    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];

        // Takes the first free slot; a graph's graphIndex is its slot.
        public NavGraph AddGraph(Type type)
        {
            var graph = (NavGraph)Activator.CreateInstance(type);
            int slot = Array.IndexOf(graphs, null);
            if (slot < 0) { slot = graphs.Length; Array.Resize(ref graphs, slot + 1); }
            graphs[slot] = graph;
            graph.graphIndex = (uint)slot;
            return graph;
        }

        public bool RemoveGraph(NavGraph graph)
        {
            int slot = graph == null ? -1 : Array.IndexOf(graphs, graph);
            if (slot < 0) return false;
            graphs[slot] = null;
            int length = graphs.Length;
            while (length > 0 && graphs[length - 1] == null) length--;
            Array.Resize(ref graphs, length);
            return true;
        }

        public byte[] SerializeGraphs(SerializeSettings settings)
        {
            var list = new JArray();
            foreach (var graph in graphs)
            {
                if (!(graph is GridGraph g)) { list.Add(null); continue; }
                var c = g.collision;
                var o = new JObject
                {
                    ["width"] = g.width, ["depth"] = g.depth, ["nodeSize"] = g.nodeSize,
                    ["center"] = new JArray(g.center.x, g.center.y, g.center.z),
                    ["neighbours"] = g.neighbours.ToString(), ["erodeIterations"] = g.erodeIterations,
                    ["maxClimb"] = g.maxClimb, ["maxSlope"] = g.maxSlope,
                    ["collision"] = new JObject
                    {
                        ["collisionCheck"] = c.collisionCheck, ["type"] = c.type.ToString(), ["diameter"] = c.diameter,
                        ["height"] = c.height, ["collisionOffset"] = c.collisionOffset, ["heightCheck"] = c.heightCheck,
                        ["mask"] = c.mask.value, ["thickRaycast"] = c.thickRaycast,
                        ["thickRaycastDiameter"] = c.thickRaycastDiameter, ["unwalkableWhenNoGround"] = c.unwalkableWhenNoGround,
                    },
                };
                if (settings != null && settings.nodes && g.nodes != null)
                {
                    var walkable = new JArray();
                    var penalty = new JArray();
                    foreach (var n in g.nodes) { walkable.Add(n.Walkable); penalty.Add(n.Penalty); }
                    o["walkable"] = walkable;
                    o["penalty"] = penalty;
                }
                list.Add(o);
            }
            return Encoding.UTF8.GetBytes(new JObject { ["graphs"] = list }.ToString(Newtonsoft.Json.Formatting.None));
        }

        // Replaces the graphs with the saved ones; grids are laid out again and take back saved node states.
        public void DeserializeGraphs(byte[] bytes)
        {
            var list = (JArray)JObject.Parse(Encoding.UTF8.GetString(bytes))["graphs"];
            graphs = new NavGraph[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                if (!(list[i] is JObject o)) continue;
                var center = (JArray)o["center"];
                var co = (JObject)o["collision"];
                var g = new GridGraph
                {
                    graphIndex = (uint)i,
                    width = (int)o["width"], depth = (int)o["depth"], nodeSize = (float)o["nodeSize"],
                    center = new Vector3((float)center[0], (float)center[1], (float)center[2]),
                    neighbours = Enum.Parse<NumNeighbours>((string)o["neighbours"]),
                    erodeIterations = (int)o["erodeIterations"], maxClimb = (float)o["maxClimb"], maxSlope = (float)o["maxSlope"],
                    collision = new GraphCollision
                    {
                        collisionCheck = (bool)co["collisionCheck"], type = Enum.Parse<ColliderType>((string)co["type"]),
                        diameter = (float)co["diameter"], height = (float)co["height"], collisionOffset = (float)co["collisionOffset"],
                        heightCheck = (bool)co["heightCheck"], mask = (int)co["mask"], thickRaycast = (bool)co["thickRaycast"],
                        thickRaycastDiameter = (float)co["thickRaycastDiameter"], unwalkableWhenNoGround = (bool)co["unwalkableWhenNoGround"],
                    },
                };
                g.ScanGraph();
                if (o["walkable"] is JArray walkable && walkable.Count == g.nodes.Length)
                {
                    var penalty = (JArray)o["penalty"];
                    for (int n = 0; n < g.nodes.Length; n++) { g.nodes[n].Walkable = (bool)walkable[n]; g.nodes[n].Penalty = (uint)penalty[n]; }
                }
                graphs[i] = g;
            }
        }
    }
}

namespace Pathfinding.Serialization
{
    public class SerializeSettings
    {
        public bool nodes = true;
    }
}
