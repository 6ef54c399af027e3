using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Assets.Scripts.AI.Influence_Maps
{
    /// <summary>
    /// Turns penalty masks into A* node penalties, so paths go around what a bot avoids. The penalty masks of one
    /// influence pass add up; the next pass over the same graph replaces them. Clear() removes all penalties.
    /// </summary>
    public static class PenaltyManager
    {
        private static readonly Dictionary<GridGraph, List<GraphNode>> PenalizedNodes = new Dictionary<GridGraph, List<GraphNode>>();
        private static readonly Dictionary<GridGraph, int> LastAppliedFrames = new Dictionary<GridGraph, int>();

        public static void ApplyPenaltyMask(GridGraph graph, InfluenceMapApplication maskApplication)
        {
            if (graph == null || graph.nodes == null || maskApplication == null || maskApplication.Mask == null)
            {
                return;
            }

            List<GraphNode> penalizedNodes;
            if (!PenalizedNodes.TryGetValue(graph, out penalizedNodes))
            {
                penalizedNodes = new List<GraphNode>();
                PenalizedNodes.Add(graph, penalizedNodes);
            }

            int lastAppliedFrame;
            if (!LastAppliedFrames.TryGetValue(graph, out lastAppliedFrame) || lastAppliedFrame != Time.frameCount)
            {
                ResetPenalties(penalizedNodes);
                LastAppliedFrames[graph] = Time.frameCount;
            }

            var mask = maskApplication.Mask;
            var valueIndexes = mask.ValueIndexes;
            var valueIndexesLength = mask.ValueIndexesLength;
            for (var iterator = 0; iterator < valueIndexesLength; iterator++)
            {
                var index = valueIndexes[iterator];
                if (index < 0 || index >= graph.nodes.Length || graph.nodes[index] == null)
                {
                    continue;
                }

                var penalty = mask.CheapGet(index) * maskApplication.Multiplier;
                if (penalty < 1f)
                {
                    continue;
                }

                var node = graph.nodes[index];
                if (node.Penalty == 0)
                {
                    penalizedNodes.Add(node);
                }

                node.Penalty += (uint) penalty;
            }
        }

        public static void Clear()
        {
            foreach (var penalizedNodes in PenalizedNodes.Values)
            {
                ResetPenalties(penalizedNodes);
            }

            PenalizedNodes.Clear();
            LastAppliedFrames.Clear();
        }

        private static void ResetPenalties(List<GraphNode> penalizedNodes)
        {
            foreach (var node in penalizedNodes)
            {
                node.Penalty = 0;
            }

            penalizedNodes.Clear();
        }
    }
}
