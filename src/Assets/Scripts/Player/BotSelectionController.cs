/*
 * Server-side unit selection for bots. A selection request picks a unit directly instead of
 * prompting a client, and no game-starting message is sent. The unit is either fixed through
 * SetBotUnit or, when randomizing, chosen before each selection as the supported bot type
 * currently least used across all players.
 */
using System;
using System.Linq;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Player
{
  public class BotSelectionController : UnitSelectionControllerServer
  {
      public UnitType NextUnitType { get; private set; }

      public override void InternalTryShowUnitSelectionToClient(bool a)
      {
          // If CanSelectUnit is false, nothing is randomized or selected.
          if (!CanSelectUnit()) return;
          if (_randomizeNextUnit)
          {
              RandomizeNextUnit();
          }
          // Monster selection takes the auto-selected monster type and ignores NextUnitType.
          if (IsSelectingMonster)
          {
              SelectUnitType(GetAutoSelectMonsterType());
              return;
          }

          SelectUnitType(new UnitEquippedItems(NextUnitType));
      }

      private bool _randomizeNextUnit = false;
      public override void TrySendGameStartingMessage(UnitType unitType)
      {
        // do nothing
      }

      /// <summary>
      /// With randomizeUnit true, NextUnitType keeps its previous value until the next selection
      /// request randomizes it.
      /// </summary>
      public void SetBotUnit(bool randomizeUnit, GameDirector.SupportedBotType botType = GameDirector.SupportedBotType.Soldier)
      {
          _randomizeNextUnit = randomizeUnit;
          if (_randomizeNextUnit) return;
          SetNextUnit(botType);
      }

      private void RandomizeNextUnit()
      {
          var countUnits =
              new int[Enum.GetValues(typeof(GameDirector.SupportedBotType)).Length];

          // Each player counts once, by their current unit or, if they have none, by their last
          // chosen unit. Players with neither are skipped.
          foreach (var player in ServerPlayerManager.AllPlayers)
          {
              UnitType unitType;
              if (player.Unit == null)
              {
                  if (player.UnitSelectionControllerServer.LastChosenUnitData == null) continue;
                  unitType = player.UnitSelectionControllerServer.LastChosenUnitData.UnitType;
              }
              else
              {
                  unitType = player.Unit.Type;
              }
			  
              // Unit types are matched to bot types by enum name, and types with no same-named bot
              // type are not counted.
              if (Enum.IsDefined(typeof(GameDirector.SupportedBotType), unitType.ToString()))
              {
                  // Indexing the array by the parsed value requires the SupportedBotType values to
                  // run 0 to n-1.
                  countUnits[(int)Enum.Parse(typeof(GameDirector.SupportedBotType), unitType.ToString())]++;
              }
          }
          // Ties go to the lowest index. For example, counts {2,0,1,0,3} give Min 0, and IndexOf
          // returns 1, the first zero.
          var minType = (GameDirector.SupportedBotType) Array.IndexOf(countUnits, countUnits.Min());
          SetNextUnit(minType);
      }

		private void SetNextUnit(GameDirector.SupportedBotType type)
		{
			switch (type)
			{
				case GameDirector.SupportedBotType.Artillery:
					NextUnitType = UnitType.Artillery;
					break;
				case GameDirector.SupportedBotType.Helicopter:
					NextUnitType = UnitType.Helicopter;
					break;
				case GameDirector.SupportedBotType.Soldier:
					NextUnitType = UnitType.Soldier;
					break;
				case GameDirector.SupportedBotType.Mech:
					NextUnitType = UnitType.Mech;
					break;
				case GameDirector.SupportedBotType.JetFighter:
					NextUnitType = UnitType.JetFighter;
					break;
				default:
					// Any value not listed above throws ArgumentException.
					throw new ArgumentException("No handling for supported bot type " + type);
			}
		}
	}
}
