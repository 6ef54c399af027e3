/*
 * Temporarily moves units back to where a client saw them, runs the caller's logic, then restores
 * their positions.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using System.Collections.Generic;
using UnityEngine;

public static class CobraLagCompensationManager
{
    public delegate void LagCompensationLogicDelegate(bool didLagCompensate);

    public static void ApplyLagCompensation(UnitMetaType unitMetaTypeToRewind, PlayerInputCommandInput input,
        LagCompensationLogicDelegate lagCompensatedLogic, float addedDelay = 0)
    {
        if (lagCompensatedLogic == null)
        {
            Debug.LogWarning("ApplyLagCompensation called with null logic");
            return;
        }

        if (input == null)
        {
            lagCompensatedLogic(false);
            return;
        }

        // Whole frames of interpolation carry into the frame number. For example, 0.6 plus a 0.05
        // s delay at 0.02 s per tick gives 3.1, so frame rises by 3 and 0.1 remains.
        int frame = input.ClientRenderFrame;
        float interpAmount = input.ClientFrameInterpolationAmount + addedDelay / Time.fixedDeltaTime;
        while (interpAmount >= 1)
        {
            interpAmount--;
            frame++;
        }
        
        List<LagCompensationToken> reverts = new List<LagCompensationToken>();
        foreach (BaseUnit unit in UnitManager.AllUnits)
        {
            // Army rewinds only army unit types and Monster only the other types; any other meta
            // type rewinds every unit.
            if (unitMetaTypeToRewind == UnitMetaType.Army && !unit.Type.IsArmyUnitType() ||
                unitMetaTypeToRewind == UnitMetaType.Monster && unit.Type.IsArmyUnitType())
            {
                continue;
            }

            if (unit.NetworkController.LagCompensationEntity == null)
            {
                continue;
            }

            LagCompensationToken revert = unit.NetworkController.LagCompensationEntity.TryLagCompensateToClientTime(frame, interpAmount);
            if (revert == null)
            {
                continue;
            }

            reverts.Add(revert); 
        }

        // Runs with true even if no unit could be rewound; positions are restored only after it
        // returns.
        lagCompensatedLogic(true);
        
        foreach (LagCompensationToken token in reverts)
        {
            token.Revert();
        }
    }
}
