/*
 * Bug minion that drives its movement animation from input on clients and hides its model when its
 * crawler animation listener signals a burrow.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units.Monster;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
[Skip]
public class BugMinion : BaseMinion
{
    public override void HandleInput(PlayerInputCommandInput input, bool isFirstExecution)
    {
        base.HandleInput(input, isFirstExecution);
        HandleLocalPlayerMovementAnimation(input, isFirstExecution);
    }

    protected virtual void HandleLocalPlayerMovementAnimation(PlayerInputCommandInput input, bool isFirstExecution)
    {
        // Runs only on clients, on the first execution of an input, and while the animator's
        // object is active.
        if (!isClient || !isFirstExecution || !VisualController.ModelAnimator.gameObject.activeSelf)
        {
            return;
        }
        
        // Movement is the input direction's length clamped to 0..1, so a length of 1.4 gives 1 and
        // a length of 0.5 stays 0.5.
        VisualController.ModelAnimator.SetFloat("Movement", Mathf.Clamp01(input.MovementDirection.magnitude));
    }
    
    public override void OnStartClient()
    {
        base.OnStartClient();
        GetComponentInChildren<CrawlerAnimationListener>().EnterBurrow += OnEnterBurrow;
    }
    
    private void OnEnterBurrow()
    {
        VisualController.Model.gameObject.SetActive(false);
    }
}
