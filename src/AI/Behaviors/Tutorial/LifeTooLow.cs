/*
 * Switches the unit's influence masks between retreat and engagement based on life. Below
 * EscapeLifePercent, the defense-point mask is enabled and the HP-and-range offset mask is
 * disabled, and the task reports true. Above it, the two masks are set the other way round. Both
 * switches are applied every tick.
 */
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.AI.Influence_Maps;
using Assets.Scripts.Units;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class LifeTooLow : Assets.Scripts.AI.Behaviors.ReactionConditional
{
    #region shared members

    public SharedUnitData       Data;
    public SharedFloat          EscapeLifePercent;

    #endregion

    private InfluenceMapDirectives _directives;

    public override void OnAwake()
    {
        base.OnAwake();

        _directives = GetComponent<InfluenceMapDirectives>();

        // Starts in engagement mode, so the defense-point mask stays off until life first drops.
        _directives.SwitchActivation(MaskType.DefensePointPosition, false);
    }

    public override TaskStatus OnUpdate()
    {
        // Strict, so a life ratio equal to the threshold stays in engagement mode.
        if (_unit.Damageable.LifeRatio < EscapeLifePercent.Value)
        {
            _directives.SwitchActivation(MaskType.DefensePointPosition, true);
            _directives.SwitchActivation(MaskType.RangeOffsetByHpAndX, false);

            return Reaction(true);
        }
        else
        {
            _directives.SwitchActivation(MaskType.DefensePointPosition, false);
            _directives.SwitchActivation(MaskType.RangeOffsetByHpAndX, true);

            return Reaction(false);
        }
    }
}
