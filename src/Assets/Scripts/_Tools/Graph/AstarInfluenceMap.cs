/*
 * Spreads influence from registered transforms across an A* grid graph, then reshapes it with
 * masks to pick the most influential node. Setup sizes the buffers to the graph. Scan clears the
 * raw buffer and floods each influencer's value outward, losing 1% per step. It then empties the
 * final mask, raises PostInfluenceMapScan and recomputes the highest node. ApplyMasks multiplies
 * the raw buffer by caller masks into _finalMask. GetTileInfluence and GetNodeWithHighestInfluence
 * see those results only after that mask's Flush.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.AI.Behaviors;
using Pathfinding;
using UnityEngine;

namespace Assets.Scripts.AI.Influence_Maps
{
    public class AstarInfluenceMap : MonoBehaviour
    {
        public enum InfluenceType
        {
            ArmyGoal,
            MonsterGoal
        }

        /// <summary>
        /// Caps each influencer's base value and scales gizmo heights: an influence of 500 draws a
        /// box 4 units tall.
        /// </summary>
        public const float MaxInfluence = 500;
        [SerializeField]
        private bool _visualDebug;
        /// <summary>
        /// Factor applied per graph step: a base of 100 gives 99 on neighbours and 98.01 two steps
        /// away.
        /// </summary>
        private const float DECAY = 0.99f;

        private GridGraph _graph;
        /// <summary>
        /// Entries whose transform has been destroyed are pruned during ApplyInfluencers.
        /// </summary>
        private readonly List<InfluencerData> _influencers = new List<InfluencerData>();
        /// <summary>
        /// Raw influence per node, indexed by NodeInGridIndex and rebuilt on every Scan; mask
        /// passes read it as the starting value of tiles not yet in the final mask.
        /// </summary>
        private float[] _influenceCleanInfluenceBuffer;
        /// <summary>
        /// Cached result of GetNodeWithHighestInfluence, reused until Scan sets _isDirty.
        /// </summary>
        private GridNode _highestInfluenceNode;
        private bool _isDirty;

        public event Action PostInfluenceMapScan;

        public GridGraph Graph
        {
            get
            {
                return _graph;
            }
        }

        /// <summary>
        /// Must run before Scan or ApplyMasks, since it allocates the buffers and both masks at the
        /// graph's width times depth.
        /// </summary>
        public void Setup(GridGraph graph)
        {
            _isDirty = false;
            _highestInfluenceNode = null;
            _graph = graph;
            BuildGraph(graph.Width, graph.Depth);
            _temporaryMask = new AstarInfluenceMask(graph.width, graph.depth);
            _finalMask = new AstarInfluenceMask(graph.width, graph.depth);
        }

        /// <summary>
        /// Reads the published side of the final mask, so a tile not written by the last ApplyMasks
        /// reads 0 even when the raw buffer holds influence there.
        /// </summary>
        public float GetTileInfluence(int nodeIndex)
        {
            return _finalMask[nodeIndex];
        }

        private void BuildGraph(int width, int depth)
        {
            var length = width * depth;
            _influenceCleanInfluenceBuffer = new float[length];
            _spreadQueueIndex = new int[length];
        }

        /// <summary>
        /// Null transforms and non-positive values are ignored; larger values are clamped, so 800
        /// is stored as 500.
        /// </summary>
        public void RegisterInfluencer(Transform influencerTransform, float baseInfluence)
        {
            if (influencerTransform == null || baseInfluence <= 0f)
            {
                return;
            }

            baseInfluence = Mathf.Min(baseInfluence, MaxInfluence);
            _influencers.Add(new InfluencerData(influencerTransform, baseInfluence));
        }

        /// <summary>
        /// Unregisters from the manager only while its singleton still exists.
        /// </summary>
        private void OnDestroy()
        {
            if (InfluenceMapManager.instance != null)
            {
                InfluenceMapManager.instance.RemoveMap(this);
            }
        }

        /// <summary>
        /// Does nothing before Setup has supplied a graph.
        /// </summary>
        public void Scan()
        {
            if (_graph == null)
            {
                return;
            }

            ClearInfluenceBuffer();
            ApplyInfluencers();
            // Drops the previous masked result, so the highest-node search below finds a node only
            // if a PostInfluenceMapScan handler applied and flushed masks.
            _finalMask.Clear();
            PostInfluenceMapScan.SafeInvoke(true);
            _isDirty = true;

            GetNodeWithHighestInfluence();
        }

        private void ClearInfluenceBuffer()
        {
            Array.Clear(_influenceCleanInfluenceBuffer, 0, _influenceCleanInfluenceBuffer.Length);
        }

        /// <summary>
        /// Runs a breadth-first flood per influencer from its nearest walkable node, writing
        /// decayed values into the shared raw buffer.
        /// </summary>
        private void ApplyInfluencers()
        {
            for (var i = 0; i < _influencers.Count; i++)
            {
                var influencer = _influencers[i];
                // Unity's bool conversion is false for destroyed objects; the index is stepped
                // back so the entry shifted into this slot is not skipped.
                if (!influencer.Transform)
                {
                    _influencers.RemoveAt(i);
                    i--;
                    continue;
                }

                // Influencers with no walkable node nearby contribute nothing this scan.
                gridNode = (GridNode)AiTools.GetNearestWalkable(_graph, influencer.Transform.position).node;
                if (gridNode == null)
                {
                    continue;
                }
                gridNodeGridIndex = gridNode.NodeInGridIndex;
                _spreadQueueLength = 0;
                _spreadQueueIterator = 0;
                _spreadQueueIndex[_spreadQueueLength] = gridNodeGridIndex;
                // The start node is set to the base outright, even if an earlier influencer left a
                // higher value there.
                _influenceCleanInfluenceBuffer[gridNodeGridIndex] = influencer.BaseInfluence;
                _spreadQueueLength++;

                // _spreadQueueIterator is the queue head and _spreadQueueLength its tail. Each
                // queued value is its parent's times 0.99, so values leave the queue in
                // non-increasing order.
                while (_spreadQueueIterator < _spreadQueueLength)
                {
                    _gridNode = _graph.nodes[_spreadQueueIndex[_spreadQueueIterator]];
                    _decayedInfluence = _influenceCleanInfluenceBuffer[_gridNode.NodeInGridIndex] * DECAY;
                    if (_gridNode.connectedGridNodes == null)
                    {
                        Debug.LogError("Connected Grid Nodes haven't been built for influence map " + name, this);
                    }
                    connectedGridNodesAmount = _gridNode.connectedGridNodes.Length;
                    for (var connectionIndex = 0; connectionIndex < connectedGridNodesAmount; connectionIndex++)
                    {
                        _connectionNode = _gridNode.connectedGridNodes[connectionIndex];
                        connectionNodeInGridIndex = _connectionNode.NodeInGridIndex;
                        _nodeInfluence = _influenceCleanInfluenceBuffer[connectionNodeInGridIndex];
                        // Only raises a neighbour, never lowers it. Because of the queue ordering,
                        // a node reached once is not queued again by the same influencer, so the
                        // queue fits in width times depth slots.
                        if (_nodeInfluence >= _decayedInfluence)
                        {
                            continue;
                        }

                        _influenceCleanInfluenceBuffer[connectionNodeInGridIndex] = _decayedInfluence;
                        _spreadQueueIndex[_spreadQueueLength] = connectionNodeInGridIndex;
                        _spreadQueueLength++;
                    }

                    _spreadQueueIterator++;
                }
            }
        }

        /// <summary>
        /// _temporaryMask merges Sum-type masks; _finalMask holds the masked influence with its
        /// pending and published sides.
        /// </summary>
        private AstarInfluenceMask _temporaryMask;
        private AstarInfluenceMask _finalMask;
        /// <summary>
        /// Scratch fields reused by the flood loop in ApplyInfluencers; they carry no state between
        /// calls.
        /// </summary>
        private float _decayedInfluence;
        private float _nodeInfluence;
        private GridNode _gridNode;
        /// <summary>
        /// Node indexes waiting to spread, sized width times depth in BuildGraph.
        /// </summary>
        private int[] _spreadQueueIndex;
        private int _spreadQueueLength;
        private int _spreadQueueIterator;
        private GridNode _connectionNode;
        private int connectedGridNodesAmount;
        private int connectionNodeInGridIndex;
        private int gridNodeGridIndex;
        private GridNode gridNode;

        /// <summary>
        /// Runs three passes over the same array. Sum masks are merged first; Penalty and
        /// MinCombine follow in array order; MulFinal comes last. Later passes therefore scale the
        /// earlier results.
        /// </summary>
        public void ApplyMasks(InfluenceMapApplication[] masks)
        {
            var temporaryMaskUsed = ApplyMaskPass(masks, delegate (InfluenceMapApplication mask, ref bool tempMaskUsed) {
                if (mask.ApplicationType == MaskApplicationType.Sum)
                {
                    if (!tempMaskUsed)
                    {
                        AstarInfluenceMask.CopyMask(_temporaryMask, mask);
                        tempMaskUsed = true;
                    }
                    else
                    {
                        AstarInfluenceMask.CombineMasks(_temporaryMask, mask);
                    }
                }
            });
            // The merged Sum result scales the raw influence of every tile it covers.
            if (temporaryMaskUsed)
            {
                ApplyMinMask(_temporaryMask);
                temporaryMaskUsed = false;
            }
            ApplyMaskPass(masks, delegate (InfluenceMapApplication mask, ref bool tempMaskUsed) {
                if (mask.ApplicationType == MaskApplicationType.Penalty)
                {
                    PenaltyManager.ApplyPenaltyMask(Graph, mask);
                }
                else if (mask.ApplicationType == MaskApplicationType.MinCombine)
                {
                    ApplyMinCombineMask(mask);
                }
            });
            // MulFinal only rescales tiles already written by the earlier passes.
            ApplyMaskPass(masks, delegate (InfluenceMapApplication mask, ref bool tempMaskUsed) {
                if (mask.ApplicationType == MaskApplicationType.MulFinal)
                {
                    ApplyMulFinalMask(mask);
                }
            });
            // Publishes the pending values and clears the pending side for the next call.
            _finalMask.Flush();
        }

        /// <summary>
        /// Starts from the tile's pending final value if written this call, else its raw influence:
        /// raw 99 with mask 0.5 gives 49.5.
        /// </summary>
        private void ApplyMinMask(AstarInfluenceMask mask)
        {
            var maskValueIndexes = mask.ValueIndexes;
            var maskValueIndexesLength = mask.ValueIndexesLength;
            for (var iterator = 0; iterator < maskValueIndexesLength; iterator++)
            {
                var index = maskValueIndexes[iterator];
                var currentValue = !_finalMask.ContainsIndex(index, false) ? _influenceCleanInfluenceBuffer[index] : _finalMask.CheapGet(index, false);
                var maskValue = mask.CheapGet(index);
                _finalMask[index] = currentValue * maskValue;
            }
        }

        /// <summary>
        /// Like ApplyMinMask but scales the mask by Multiplier first. Repeated masks compound: 99
        /// times 0.5, then times 0.4, gives 19.8.
        /// </summary>
        private void ApplyMinCombineMask(InfluenceMapApplication maskApplication)
        {
            var mask = maskApplication.Mask;
            var maskValueIndexes = mask.ValueIndexes;
            var maskValueIndexesLength = mask.ValueIndexesLength;
            for (var iterator = 0; iterator < maskValueIndexesLength; iterator++)
            {
                var index = maskValueIndexes[iterator];
                var currentValue = !_finalMask.ContainsIndex(index, false) ? _influenceCleanInfluenceBuffer[index] : _finalMask.CheapGet(index, false);
                var maskValue = mask.CheapGet(index) * maskApplication.Multiplier;
                _finalMask[index] = currentValue * maskValue;
            }
        }

        /// <summary>
        /// Blends the factor between 1 and the mask value: with mask 0.2 and Multiplier 0.5 the
        /// factor is 0.6, and Multiplier 0 leaves tiles unchanged.
        /// </summary>
        private void ApplyMulFinalMask(InfluenceMapApplication maskApplication)
        {
            var mask = maskApplication.Mask;
            var maskValueIndexes = mask.ValueIndexes;
            var maskValueIndexesLength = mask.ValueIndexesLength;
            for (var iterator = 0; iterator < maskValueIndexesLength; iterator++)
            {
                var index = maskValueIndexes[iterator];
                if (!_finalMask.ContainsIndex(index, false))
                {
                    continue;
                }
                var currentValue = _finalMask.CheapGet(index, false);
                var maskValue = maskApplication.Multiplier * (maskApplication.Mask[index] - 1) + 1;
                _finalMask[index] = currentValue * maskValue;
            }
        }

        /// <summary>
        /// Skips null entries and masks whose size differs from the final mask, logging a warning.
        /// The flag passed by ref lets the Sum pass know whether a first mask was already copied.
        /// </summary>
        private bool ApplyMaskPass(InfluenceMapApplication[] masks, MaskPassDelegate applicationAction)
        {
            var temporaryMaskUsed = false;
            for (var i = 0; i < masks.Length; i++)
            {
                if (masks[i] == null)
                {
                    continue;
                }
                if (_finalMask.Width != masks[i].Mask.Width
                    || _finalMask.Depth != masks[i].Mask.Depth)
                {
                    Debug.LogWarningFormat("Mask <{0}> is of size {1} (expected {2})", masks[i].Mask, masks[i].Mask.Width * masks[i].Mask.Depth, _finalMask.Width * _finalMask.Depth);

                    continue;
                }
                applicationAction(masks[i], ref temporaryMaskUsed);
            }

            return temporaryMaskUsed;
        }

        /// <summary>
        /// Returns the cache unless a Scan happened since. Comparison is strict, so the first of
        /// equal maxima wins; if no published value exceeds 0 the result is null.
        /// </summary>
        public GridNode GetNodeWithHighestInfluence()
        {
            if (!_isDirty && _highestInfluenceNode != null)
            {
                return _highestInfluenceNode;
            }

            var highestInfluence = 0f;
            var index = -1;
            for (var indexIterator = 0; indexIterator < _finalMask.ValueIndexesLength; indexIterator++)
            {
                if (_finalMask[_finalMask.ValueIndexes[indexIterator]] <= highestInfluence)
                {
                    continue;
                }

                index = _finalMask.ValueIndexes[indexIterator];
                highestInfluence = _finalMask[_finalMask.ValueIndexes[indexIterator]];
            }

            _highestInfluenceNode = highestInfluence == 0 ? null : Graph.nodes[index];
            _isDirty = false;
            return _highestInfluenceNode;
        }

        private delegate void MaskPassDelegate(InfluenceMapApplication application, ref bool temporaryMaskUsed);

        /// <summary>
        /// Draws the raw buffer, not the masked result: influence 250 gives a green box 2 units
        /// tall at half opacity, lifted so it sits on the node.
        /// </summary>
        public void OnDrawGizmos()
        {
            if (!_visualDebug || _graph == null || _graph.nodes == null || _influenceCleanInfluenceBuffer == null)
            {
                return;
            }
            var boxSize = Vector3.one * _graph.nodeSize;
            for (var i = 0; i < _graph.nodes.Length; i++)
            {
                var influence = _influenceCleanInfluenceBuffer[i];
                if (influence <= 0)
                {
                    continue;
                }
                var node = _graph.nodes[i];
                var nodePosition = (Vector3)node.position;
                var normalizedGizmoInfluenceValue = influence / MaxInfluence;
                boxSize.y = 4f * normalizedGizmoInfluenceValue;
                nodePosition.y += boxSize.y / 2;
                Gizmos.color = new Color(0, 1, 0, normalizedGizmoInfluenceValue);
                Gizmos.DrawWireCube(nodePosition, boxSize);
            }
        }
    }
}
