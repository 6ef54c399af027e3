/*
 * Holds the game name in three spellings, plus the client state. Setting the client state raises
 * ClientStateChanged with the new value every time, even when the value is unchanged.
 */
using Assets.Scripts.Types;
using System;
using UnityEngine;

namespace Assets.Scripts.Managers
{
  public static class GameManager
  {
    public const string GameName = "Monster Blasters";
    public const string GameNameLowercase = "monster blasters";
    public const string GameNameLowercaseNoSpaces = "monsterblasters";

    #region GLOBAL EVENTS

    public static event Action<ClientStateType> ClientStateChanged;

    private static ClientStateType _clientState;

    public static ClientStateType ClientState
    {
      get
      {
        return _clientState;
      }

      set
      {
        _clientState = value;
        ClientStateChanged.SafeInvoke(_clientState);
      }
    }
    #endregion
  }
}
