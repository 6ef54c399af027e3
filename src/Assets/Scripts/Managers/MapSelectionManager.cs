/*
 * Chooses the map for the next round from the arena-keyed map progression, capped by the lowest
 * arena among human players, and remembers the chosen id so later calls avoid repeating it. When
 * the game state changes to RestartRound the remembered id is cleared, so the next call takes the
 * first-pick path again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Networking;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using MideRel.Extensions;
using Types;
using UnityEngine;

namespace Assets.Scripts.Managers
{
  public static class MapSelectionManager
  {
    /// <summary>
    /// Static constructors run before the first use of the class, so restarts only reset the id
    /// once something has touched this class.
    /// </summary>
    static MapSelectionManager()
    {
      CobraStateMachine.GameStateChanged += OnGameStateChanged;
    }

    public static string CurrentMapId
    {
      get; private set;
    }

    private static void OnGameStateChanged(GameStateType gameStateType)
    {
      if (gameStateType != GameStateType.RestartRound)
      {
        return;
      }
      CurrentMapId = null;
    }

    public static SegmentData GetRandomAvailableMap()
    {
      // The lowest arena among human players decides which progression entries are eligible.
      var lowestPlayerArena = ServerPlayerManager.AllHumanPlayers.Min(player => player.PlayerArena);

      var progression = GlobalConfigManager.instance.MapsProgression;
      if (CurrentMapId == null)
      {
        // The first pick is the entry with the highest arena key not above the lowest player
        // arena, e.g. keys 1, 3 and 5 with a lowest arena of 4 give key 3's map.
        string randomMapId = progression
          .Where(pair => pair.Key <= lowestPlayerArena)
          .OrderByDescending(pair => pair.Key)
          .Take(1)
          .Select(pair => pair.Value)
          .FirstOrDefault();
        if (randomMapId == null)
        {
          Debug.LogErrorFormat("Min player arena is {0}, failed to find any suitable maps!", lowestPlayerArena);
          // CurrentMapId stays null here, so the next call comes back to this first-pick path.
          return GetRandomMap(GameModeType.Arcade);
        }
        var newRandomMap = GetMapByIdOrFallbackToRandom(randomMapId);
        // The progression id is stored even if the segment lookup fell back to a random map.
        CurrentMapId = randomMapId;
        return newRandomMap;
      }

      var mapCandidates = progression
        .Where(pair => pair.Key <= lowestPlayerArena)
        .Select(pair => pair.Value)
        .ToList();
      
      if (mapCandidates.Count == 0)
      {
        Debug.LogErrorFormat("Min player arena is {0}, failed to find any suitable maps!", lowestPlayerArena);
        return GetRandomMap(GameModeType.Arcade);
      }
      else if (mapCandidates.Count == 1)
      {
        // A single candidate is returned without updating CurrentMapId.
        return GetMapByIdOrFallbackToRandom(mapCandidates[0]);
      }

      // Make sure the map doesn't repeat itself
      mapCandidates.Remove(mapCandidates.FirstOrDefault(id => id == CurrentMapId));

      // With candidates A, B and C and a current map of B, the pick is made from A and C.
      var randFromList = mapCandidates[UnityEngine.Random.Range(0, mapCandidates.Count)];
      CurrentMapId = randFromList;
      return GetMapByIdOrFallbackToRandom(randFromList);
    }

    private static SegmentData GetMapByIdOrFallbackToRandom(string mapIdToGet)
    {
      var realMap = SegmentManager.GetSegment(mapIdToGet);
      if (realMap == null)
      {
        // An id with no segment falls back to a random Arcade segment.
        return GetRandomMap(GameModeType.Arcade);
      }

      return realMap;
    }

    private static SegmentData GetRandomMap(GameModeType gameModeType)
    {
      var segments = SegmentManager.SegmentDataList
        .Where(data => data.GameModeType == gameModeType)
        .ToArray();
      if (segments.IsNullOrEmpty())
      {
        // Raised when no segment of the requested mode exists, so callers of the fallback see an
        // exception, not null.
        throw new Exception($"No segments found for game mode {gameModeType}");
      }
      var randomMap = segments[UnityEngine.Random.Range(0, segments.Length)];
      return randomMap;
    }
  }
}
