/*
 * Picks monster players by a weighted random draw in which each player's MutationPoints is the
 * weight. Only players with positive points enter at first; if they are too few, every other
 * player is added with weight 1, and if there are still too few, the amount is lowered to the
 * number available. Each winner is removed before the next draw, so no player is chosen twice.
 */
using System.Collections.Generic;
using Assets.Scripts.Managers.Interfaces;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Server.WeightedRandom;

public class MonsterWeightedRandomSelectionManager : IMonsterSelectionManager
{
    public List<PlayerControllerServer> SelectNewMonsters(int monsterAmount, List<PlayerControllerServer> playerControllers)
    {
        var generator = new WeightedChanceGenerator<PlayerControllerServer>();
        foreach (PlayerControllerServer player in playerControllers)
        {
            if(player.MutationPoints <= 0) continue;
            generator.AddChance(new WeightedChance<PlayerControllerServer>(player.MutationPoints, player));
        }
        UnityEngine.Debug.LogFormat("Added {0} players with more than 0 mutation to selection list", generator.CountChances());

        // Example: two monsters are needed and only one player has 5 points, so every zero-point
        // player joins at weight 1. The 5-point player then weighs five times as much as each of
        // the others.
        if (generator.CountChances() < monsterAmount)
        {
            foreach (PlayerControllerServer player in playerControllers)
            {
                if(player.MutationPoints > 0) continue;
                generator.AddChance(new WeightedChance<PlayerControllerServer>(1f, player));
            }
        }
        UnityEngine.Debug.LogFormat("Added {0} players with more than 0 mutation to selection list out of {1}",
            generator.CountChances(), playerControllers.Count);
            
        if (generator.CountChances() < monsterAmount)
        {
            UnityEngine.Debug.LogErrorFormat("Not enough players to choose {0} monsters. Choosing only {1}",
                monsterAmount, generator.CountChances());
            monsterAmount = generator.CountChances();
        }
        UnityEngine.Debug.LogFormat("Completed to {0} players", generator.CountChances());
        
        var players = new List<PlayerControllerServer>(monsterAmount);
        for (var i = 0; i < monsterAmount; i++)
        {
            PlayerControllerServer player = generator.GenerateWeightedResult();
            // Removing the winner keeps later draws from returning the same player.
            generator.RemoveChance(player);
            players.Add(player);
        }
        UnityEngine.Debug.LogFormat("Selected a total of {0} players", players.Count);
        return players;
    }
}
