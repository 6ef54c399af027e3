/*
 * Succeeds when the strongest node on the unit's influence map is at least as strong as a
 * threshold derived from Range. Minions read the influence directives of their parent monster, and
 * any other unit reads its own component. Both are resolved once at awake.
 */
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.AI.Influence_Maps;
using Assets.Scripts.Units.Monster;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Assets.Scripts.Utils;

namespace Assets.Scripts.AI.Behaviors
{
    public class IsHighestInfluenceInRange : Conditional
    {
        public SharedFloat Range;

        private BaseUnit _unit;

        private InfluenceMapDirectives _directives;

        public override void OnAwake()
        {
            base.OnAwake();

            _unit = GetComponent<BaseUnit>();

            if (_unit.Type.IsMinionUnitType())
            {
                // Minions share their parent monster's directives, so every minion of one monster
                // reads the same influence map.
                _directives = ((BaseMinion)_unit).ParentMonster.MinionInflunceDirectives;
            }
            else
            {
                _directives = GetComponent<InfluenceMapDirectives>();
            }
        }

        public override TaskStatus OnUpdate()
        {
            var highestNode = _directives.InfluenceMap.GetNodeWithHighestInfluence();

            // A map that yields no highest node fails instead of comparing.
            if (highestNode == null)
            {
                return TaskStatus.Failure;
            }

            // The threshold is 500 × (1 − Range), so Range 0.2 needs at least 400, and Range 1
            // accepts any influence that is not negative.
            if (_directives.InfluenceMap.GetTileInfluence(highestNode.NodeInGridIndex) < 500f * (1 - Range.Value))
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}
