/*
 * Holds one immutable snapshot of round rewards, built through FromRoundOverPlayerResult from the
 * server result plus values passed in by the caller. When the result has no Id, the constructor
 * swaps in a result built from the client's current meta state, so nothing appears gained. Gained
 * coins are taken as the result's cash minus the cash the client holds right now.
 */
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.UI.RoundEnd.New;

namespace Assets.Scripts.UI.ScoreScreen
{
	using UnityEngine;

	public class ScoreScreenRewardsModel
	{
		/// <summary>
		/// Private, so instances come only from FromRoundOverPlayerResult. Every property is
		/// assigned here and has a private setter.
		/// </summary>
		private ScoreScreenRewardsModel(RoundOverPlayerResult roundOverPlayerResult, int mutationPoints, int currentPrevArenaMax, int newPrevArenaMax, RoundStatsData roundStats, bool localPlayerWasMonster)
		{
			// An empty or null Id counts as a missing result and is replaced by the current-state
			// defaults.
			if(string.IsNullOrEmpty(roundOverPlayerResult.Id))
			{
				roundOverPlayerResult = GetDefaultRoundOverPlayerResult();
			}

			MutationPoints = mutationPoints;
			GainedRank = roundOverPlayerResult.RankPoints;
			NewRank = roundOverPlayerResult.TotalRankPoints;
			Arena = roundOverPlayerResult.Arena;
			NewArenaMax = roundOverPlayerResult.MaxRankPoints;
			Cash = roundOverPlayerResult.Cash;
			// This reads the client's cash at construction time, so it must run before that cash
			// is updated. For example, a result of 1200 against 1000 held gives 200. With the
			// default result it is always 0.
			GainedCoins = Cash - PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash;
			Gems = roundOverPlayerResult.Gems;
			CurrentPrevArenaMax = currentPrevArenaMax;
			NewPrevArenaMax = newPrevArenaMax;
			IsMonsterChestReceived = roundOverPlayerResult.ReceivedMonsterChest;
			IsStarChestReceived = roundOverPlayerResult.ReceivedCrownChest;
			ReceivedArmyChestType = roundOverPlayerResult.ChestType;
			RoundStats = roundStats;
			GainedStars = roundOverPlayerResult.StarPoints;
			IsLocalPlayerWasMonster = localPlayerWasMonster;

			// Logs through ToString: mutation points, cash and gems.
			Debug.Log(this);
		}

		private RoundOverPlayerResult GetDefaultRoundOverPlayerResult()
		{
			// Copies the current cash, gems, arena and rank, with zero rank gain and no chests, so
			// the screen shows no change.
			RoundOverPlayerResult defaultRoundResult = new RoundOverPlayerResult
			{
				Id = PlayerMetaStateClientManager.PlayerId,
				Arena = PlayerMetaStateClientManager.Arena,
				Cash = PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash,
				ChestType = Assets.Scripts.Networking.Meta.Types.ChestType.None,
				CrownPoints = 0,
				Gems = PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems,
				MaxRankPoints = PlayerMetaStateClientManager.MaxRankPoints,
				TotalRankPoints = PlayerMetaStateClientManager.PlayerRank,
				RankPoints = 0,
				ReceivedCrownChest = false,
				ReceivedMonsterChest = false,
			};

			return defaultRoundResult;
		}

		public static ScoreScreenRewardsModel FromRoundOverPlayerResult(RoundOverPlayerResult roundOverPlayerResult, int mutationPoints, int currentPrevArenaMax, int newPrevArenaMax, RoundStatsData roundStats, bool localPlayerWasMonster)
		{
			return new ScoreScreenRewardsModel(roundOverPlayerResult, mutationPoints, currentPrevArenaMax ,newPrevArenaMax, roundStats, localPlayerWasMonster);
		}

		public override string ToString()
		{
			return string.Format("Round Rewards Received: Mutation={0}, Cash={1}, Gems={2}",
				MutationPoints, Cash, Gems);
		}


		public bool IsLocalPlayerWasMonster { get; private set; }

		public int GainedStars { get; private set; }

		public RoundStatsData RoundStats { get; private set; }

		public int Cash { get; private set; }

		public int Gems { get; private set; }

		public int GainedRank { get; private set; }

		public int GainedCoins { get; private set; }

		public int NewRank { get; private set; }

		public int Arena { get; private set; }

		public int NewArenaMax { get; private set; }

		public int CurrentPrevArenaMax { get; private set; }

		public int NewPrevArenaMax { get; private set; }

		public float MutationPoints { get; private set; }

		public int CurrentRank { get; private set; }

		public int CurrentArenaMax { get; private set; }

		
		public bool IsMonsterChestReceived { get; private set; }

		public bool IsStarChestReceived { get; private set; }

		/// <summary>
		/// Derived from the chest type: any type other than None counts as received.
		/// </summary>
		public bool IsArmyChestReceived { get { return ReceivedArmyChestType != Assets.Scripts.Networking.Meta.Types.ChestType.None; } }

		public Assets.Scripts.Networking.Meta.Types.ChestType ReceivedArmyChestType{ get; private set; }
	}
}
