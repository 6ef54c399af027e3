using System.Collections.Generic;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using UnityEngine.Networking;

namespace Assets.Scripts.Data
{
  // The current round: its id (made by the server's unit selection state, sent to the clients and to reconnecting
  // players) and, on the server, the human players it started with and those who joined it later (analytics).
  public static class RoundData
  {
    private static readonly HashSet<PlayerControllerServer> HumanPlayersAtRoundStart = new HashSet<PlayerControllerServer>();
    private static readonly HashSet<PlayerControllerServer> HumanPlayersJoinedInRound = new HashSet<PlayerControllerServer>();

    public static string RoundId { get; private set; }

    public static int HumanPlayersInRoundStart { get; private set; }

    public static int PlayersJoinedInRoundCounter
    {
      get
      {
        foreach (var humanPlayer in ServerPlayerManager.AllHumanPlayers)
        {
          if (!HumanPlayersAtRoundStart.Contains(humanPlayer))
          {
            HumanPlayersJoinedInRound.Add(humanPlayer);
          }
        }

        return HumanPlayersJoinedInRound.Count;
      }
    }

    public static void SetRoundId(string roundId)
    {
      if (roundId == RoundId)
      {
        return;
      }

      RoundId = roundId;
      ResetPlayers();
      if (!NetworkServer.active)
      {
        return;
      }

      HumanPlayersAtRoundStart.UnionWith(ServerPlayerManager.AllHumanPlayers);
      HumanPlayersInRoundStart = HumanPlayersAtRoundStart.Count;
    }

    public static void Reset()
    {
      RoundId = null;
      ResetPlayers();
    }

    private static void ResetPlayers()
    {
      HumanPlayersAtRoundStart.Clear();
      HumanPlayersJoinedInRound.Clear();
      HumanPlayersInRoundStart = 0;
    }
  }
}
