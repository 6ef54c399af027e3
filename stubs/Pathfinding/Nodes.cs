// Stand-in for the A* Pathfinding Project's nodes (namespace Pathfinding; the asset is not rebuilt): Int3
// positions in millimetres, graph nodes with walkability and penalty, grid nodes that know their index in the grid
// and list their neighbours, the game's connectedGridNodes cache (DynamicArray), and nearest-node queries' types.
using System;
using UnityEngine;

namespace Pathfinding
{
    public struct Int3
    {
        public const int Precision = 1000;
        public int x, y, z;

        public Int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public static explicit operator Vector3(Int3 p) => new Vector3(p.x / (float)Precision, p.y / (float)Precision, p.z / (float)Precision);
        public static explicit operator Int3(Vector3 v) =>
            new Int3((int)Math.Round(v.x * Precision), (int)Math.Round(v.y * Precision), (int)Math.Round(v.z * Precision));

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public abstract class GraphNode
    {
        public Int3 position;
        public bool Walkable { get; set; } = true;
        public uint Penalty { get; set; }

        public abstract void GetConnections(Action<GraphNode> action);
    }

    public class GridNode : GraphNode
    {
        internal GridGraph m_graph;
        public int NodeInGridIndex { get; set; }
        public DynamicArray<GridNode> connectedGridNodes;

        static readonly int[] s_dx = { 0, 1, 0, -1, 1, 1, -1, -1 }, s_dz = { -1, 0, 1, 0, -1, 1, 1, -1 };

        // Walkable neighbours in the grid: 4 sides, plus the diagonals for Eight (two of them for Six).
        public override void GetConnections(Action<GraphNode> action)
        {
            if (!Walkable || m_graph?.nodes == null) return;
            int w = m_graph.width, d = m_graph.depth, x = NodeInGridIndex % w, z = NodeInGridIndex / w;
            int count = m_graph.neighbours == NumNeighbours.Eight ? 8 : m_graph.neighbours == NumNeighbours.Six ? 6 : 4;
            for (int i = 0; i < count; i++)
            {
                int k = m_graph.neighbours == NumNeighbours.Six && i >= 4 ? (i == 4 ? 5 : 7) : i;
                int nx = x + s_dx[k], nz = z + s_dz[k];
                if (nx < 0 || nz < 0 || nx >= w || nz >= d) continue;
                var n = m_graph.nodes[nz * w + nx];
                if (n.Walkable) action(n);
            }
        }
    }

    // A free point of a path made where no graph covers the query.
    sealed class PathPointNode : GraphNode
    {
        public PathPointNode(Vector3 p) { position = (Int3)p; }
        public override void GetConnections(Action<GraphNode> action) { }
    }

    public class DynamicArray<T>
    {
        T[] m_items;
        int m_count;

        public DynamicArray(int capacity) { m_items = new T[Math.Max(1, capacity)]; }

        public int Length => m_count;
        public T this[int index]
        {
            get { if ((uint)index >= (uint)m_count) throw new IndexOutOfRangeException(); return m_items[index]; }
            set { if ((uint)index >= (uint)m_count) throw new IndexOutOfRangeException(); m_items[index] = value; }
        }

        public void Add(T item)
        {
            if (m_count == m_items.Length) Array.Resize(ref m_items, m_items.Length * 2);
            m_items[m_count++] = item;
        }

        public void Clear()
        {
            Array.Clear(m_items, 0, m_count);
            m_count = 0;
        }
    }

    public enum NumNeighbours { Four, Eight, Six }

    public class NNConstraint
    {
        public bool constrainWalkability = true;
        public bool walkable = true;

        public static NNConstraint Default => new NNConstraint();

        public virtual bool Suitable(GraphNode node) => !constrainWalkability || node.Walkable == walkable;
    }

    public struct NNInfoInternal
    {
        public GraphNode node;
        public Vector3 clampedPosition;

        public NNInfoInternal(GraphNode node)
        {
            this.node = node;
            clampedPosition = node != null ? (Vector3)node.position : Vector3.zero;
        }
    }
}
