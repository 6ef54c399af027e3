/*
 * Picks which players become monsters by grouping each player with their squad, ranking the groups
 * by average mutation points and greedily taking whole groups from the highest average down while
 * they fit in the remaining slots. A player already placed through an earlier squad is skipped
 * when reached in the input list, so each squad forms one group. Because the fit check keeps
 * groups whole, the result can hold fewer players than requested, which is logged and returned as
 * is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers.Interfaces;
using Assets.Scripts.Player.Controller;
using UnityEngine;

namespace Assets.Scripts.Managers
{
  public class MonsterLongestTimeSelectionManager : IMonsterSelectionManager
  {
    #region IMonsterSelectionManager Implementation

    public List<PlayerControllerServer> SelectNewMonsters(int monsterAmount, List<PlayerControllerServer> playerControllers)
    {
      // Invalid counts or a list shorter than the request throw at once, before any grouping.
      if (monsterAmount <= 0)
      {
        throw new Exception($"Received {monsterAmount} monsters to spawn, must be a positive number.");
      }

      if (playerControllers == null)
      {
        throw new Exception("Received null player list.");
      }
      if (playerControllers.Count < monsterAmount)
      {
        throw new Exception($"Instructed to choose {monsterAmount} monsters, but received {playerControllers.Count} players.");
      }

      // Create and build player mutation data
      var mutationData = new List<PlayerMutationData>();
      var handledPlayers = new HashSet<PlayerControllerServer>();

      foreach (var player in playerControllers)
      {
        if (handledPlayers.Contains(player))
        {
          continue;
        }

        // One data object is shared by every member of this squad, so the squad is ranked and
        // chosen as a unit.
        var data = new PlayerMutationData();

        // Squad members are taken from the squad itself and are added whether or not they appear
        // in playerControllers.
        var squad = SessionFriendsManager.Instance.GetSquadByTeamMemberId(player.PlayerId);
        if (squad != null)
        {
          foreach (var squadMember in squad.Members)
          {
            AddPlayerMutation(mutationData, data, squadMember, handledPlayers);
          }
        }
        else
        {
          AddPlayerMutation(mutationData, data, player, handledPlayers);
        }
      }

      // Select players to mutate into monsters
      var playersToMutate = new List<PlayerControllerServer>();
      // Groups with a higher average come first; LINQ ordering is stable, so ties keep their input
      // order.
      var playerArenaSortedData = mutationData.OrderByDescending(data => data.MutationPoints);
      foreach (var data in playerArenaSortedData)
      {
        // For 3 monsters and groups of 2 (average 9), 2 (average 7) and 1 (average 4), the first
        // is taken, the second is skipped because 2 exceeds the 1 slot left, and the third fills
        // it.
        if (data.Players.Count > monsterAmount - playersToMutate.Count)
        {
          // Don't choose this batch if it would make our list have too many monsters
          continue;
        }

        playersToMutate.AddRange(data.Players);
        if (playersToMutate.Count >= monsterAmount)
        {
          if (playersToMutate.Count > monsterAmount)
          {
            // We should never reach here, log if we do
            Debug.LogWarningFormat("We tried to pick {0} monsters, but got {1}!", monsterAmount, playersToMutate.Count);
            playersToMutate.RemoveRange(monsterAmount - 1, playersToMutate.Count - monsterAmount);
          }
          break;
        }
      }

      // If we didn't pick enough monsters, something went wrong
      if (playersToMutate.Count != monsterAmount)
      {
        Debug.LogWarningFormat("We were supposed to pick {0} monsters, but picked only {1}!", monsterAmount, playersToMutate.Count);
      }

      return playersToMutate;
    }

    #endregion IMonsterSelectionManager Implementation

    /// <summary>
    /// Holds one squad or lone player together with the sum of its members' mutation points.
    /// </summary>
    private class PlayerMutationData
    {
      #region Public Fields

      public readonly List<PlayerControllerServer> Players = new List<PlayerControllerServer>();

      #endregion Public Fields

      #region Private Fields

      private int _mutationPoints;

      #endregion Private Fields

      #region Public Properties

      public int MutationPoints
      {
        get
        {
          // Integer average, e.g. 10 and 5 points give 15 / 2 = 7; groups in the ranking list
          // always hold a player, since they are registered only after a non-null one is added.
          return _mutationPoints / Players.Count;
        }
      }

      #endregion Public Properties

      #region Public Methods

      /// <summary>
      /// Null players are ignored, leaving both the list and the point sum unchanged.
      /// </summary>
      public void AddPlayer(PlayerControllerServer player)
      {
        if (player == null)
        {
          return;
        }
        Players.Add(player);
        _mutationPoints += player.MutationPoints;
      }

      #endregion Public Methods
    }

    #region Private Methods

    /// <summary>
    /// Adds the player to its group and marks them handled; the Contains check registers a shared
    /// squad group only once however many members join it.
    /// </summary>
    private static void AddPlayerMutation(List<PlayerMutationData> mutationData, PlayerMutationData data, 
      PlayerControllerServer player, HashSet<PlayerControllerServer> handledPlayers)
    {
      if (player == null)
      {
        Debug.LogError("Attempted to add null player to mutation data!");
        return;
      }

      data.AddPlayer(player);
      handledPlayers.Add(player);
      if (!mutationData.Contains(data))
      {
        mutationData.Add(data);
      }
    }

    #endregion Private Methods
  }
}
