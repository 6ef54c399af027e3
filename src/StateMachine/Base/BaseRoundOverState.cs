/*
 * Base for the round-over state, which owns the static events that announce a round's end. These
 * are the server-side result and response events, a client-side end-game event, and army or
 * monster win notices. Subclasses raise them through the protected helpers, and destroying any
 * instance clears all of them.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Data;
using MideRel.Extensions;
using Assets.Scripts.Tutorial;
using UnityEngine.Analytics;
using EventType = Analytics.EventType;

// ReSharper disable once CheckNamespace

namespace StateMachine.Base
{
	public abstract class BaseRoundOverState : BaseNetworkedGameState
	{
		public delegate void RoundOver(bool didMonstersWin, List<RoundEndPlayerData> roundEndPlayersData);

		public delegate void PostRoundOverResponse(UnitMetaType winningTeam, RoundOverPlayerResult[] roundOverPlayerResults, List<RoundEndPlayerData> roundEndPlayerDatas);

		public delegate void EndGameDelegate(RoundOverData roundOverData);

		public static event PostRoundOverResponse RoundOverResponseServer;
		public static event RoundOver RoundOverServer;
		public static event EndGameDelegate RoundOverClient;

		public static event Action ArmyWon;
		public static event Action MonstersWon;

		/// <summary>
		/// Reporting RoundOver lets the state machine find a derived state by its type.
		/// </summary>
		public override GameStateType GameStateType => GameStateType.RoundOver;

		protected static void OnRoundOverServer(bool didmonsterswin, List<RoundEndPlayerData> roundendplayersdata)
		{
			// Copying the delegate to a local before the null check means an unsubscribe between
			// check and call cannot leave a null to invoke; the other helpers follow the same
			// pattern.
			var roundOverServerCopy = RoundOverServer;
			if (roundOverServerCopy != null)
			{
				roundOverServerCopy(didmonsterswin, roundendplayersdata);
			}
		}

		protected static void OnRoundOverResponseServer(UnitMetaType winningteam, RoundOverPlayerResult[] roundoverplayerresults, List<RoundEndPlayerData> roundendplayerdatas)
		{
			var roundOverResponseServerCopy = RoundOverResponseServer;
			if (roundOverResponseServerCopy != null)
			{
				roundOverResponseServerCopy(winningteam, roundoverplayerresults, roundendplayerdatas);
			}
		}

		protected static void OnRoundOverClient(RoundOverData roundoverdata)
		{
			var roundOverClientCopy = RoundOverClient;
			if (roundOverClientCopy != null)
			{
				roundOverClientCopy(roundoverdata);
			}
		}

		protected static void OnArmyWon()
		{
			var armyWonCopy = ArmyWon;
			if (armyWonCopy != null)
			{
				armyWonCopy();
			}
		}

		protected static void OnMonstersWon()
		{
			var monstersWonCopy = MonstersWon;
			if (monstersWonCopy != null)
			{
				monstersWonCopy();
			}
		}

		protected virtual void OnDestroy()
		{
			// The events are static, so they outlive this object; clearing them here drops every
			// subscriber, including those registered through other instances.
			ArmyWon = null;
			MonstersWon = null;
			RoundOverClient = null;
			RoundOverResponseServer = null;
			RoundOverServer = null;
		}
	}
}
