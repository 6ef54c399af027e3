/*
 * Runs only on the server. It sends each living army unit whose player has a server-side
 * controller and is not a bot a targeted call to cover its screen with acid for _duration seconds.
 * No client-side effect is played.
 */
using System;
using CobraNewtonsoft.Json;
using UnityEngine;
using Beebyte.Obfuscator;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;


[Skip]
[JsonObject(MemberSerialization.OptIn)]
public class AcidCoverCloudAbility : BaseMonsterAbility
{
    
    /// <summary>
    /// Because of JsonProperty, JSON configuration can override this inspector value.
    /// </summary>
    [JsonProperty]
    [SerializeField]
    [Tooltip("Duration of ability effect on army players")]
    [Range(1f, 10f)]
    private float _duration = 4f;


    protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input = null)
    {
        if (!isServer) return;

        foreach (var armyUnit in UnitManager.ArmyUnits)
        {
            if (!armyUnit.Damageable.IsAlive) continue;

            var playerControllerServer = armyUnit.PlayerController.ServerController;

            // Units without a server controller, and bots, get no screen cover.
            if (playerControllerServer == null || playerControllerServer.IsBot) continue;

            playerControllerServer.ClientController.CallTargetCoverScreenWithAcid(playerControllerServer.connectionToClient, _duration);
        }
    }
    protected override void ActivateClientEffects(PlayerInputCommandInput input = null) { }
}
