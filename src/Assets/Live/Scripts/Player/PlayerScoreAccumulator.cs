/*
 * Relays score gains from server to client. On the server it subscribes to the spawned unit's
 * UnitScoreManager and merges each gain into a record keyed by target net id and gain type. The
 * base accumulator writes the records as a count byte, then a type byte, float score and uint
 * target id for each record, and clears them. On the client these fields are read back and raised
 * through the static ScoreGained event with the target object, or with null when there is no
 * target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Score;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;


namespace Assets.Scripts.Player
{
	public class PlayerScoreAccumulator : BasePlayerDataAccumulator
	{
		public delegate void ScoreGainedDelegate(GameObject scoreSourceGameObject, ScoreGainType type, float scoreGainAmount);
		public static event ScoreGainedDelegate ScoreGained;

		protected override GameNetworkMessageType DataMessageType { get { return GameNetworkMessageType.ScoreGain; } }

		private readonly List<ScoreGainData> _gainedScores = new List<ScoreGainData>();

	    protected override void ClearEventListeners()
		{
			ScoreGained = null;
			if (Unit == null)
				return;
			// Detaches OnScoreIncreased from the current unit's score manager, if both still
			// exist.
			var unitScoreManager = Unit.GetComponent<UnitScoreManager>();
			if (unitScoreManager == null)
				return;
            unitScoreManager.ScoreIncreased -= OnScoreIncreased;
		}

		protected override void ReadData(NetworkReader reader)
		{
		    // With no listeners the method returns before reading any field.
		    if (ScoreGained == null)
		        return;

			byte scoreTypeCount = reader.ReadByte();
			for (int i = 0; i < scoreTypeCount; i++)
			{
				var type = (ScoreGainType)reader.ReadByte();
				float gainedScore = reader.ReadSingle();
			    var targetNetId = reader.ReadUInt32();

			    // A target id of 0 means the gain has no target object, so it is raised with null
			    // at once.
			    if (targetNetId == 0)
			    {
			        ScoreGained(null, type, gainedScore);
			        continue;
                }

			    // type and gainedScore are declared inside the loop body, so each callback
			    // captures its own pair of values.
			    NetworkUtil.FindLocalClientObject(new NetworkInstanceId(targetNetId),
			        (foundGameObject) => { ScoreGained(foundGameObject, type, gainedScore);});
			}
		}

        
		protected override void CleanAccumulatedData()
		{
			_gainedScores.Clear();
		}

		protected override bool HasDataToWrite()
		{
			return _gainedScores.Count > 0;
		}

		protected override void WriteAccumulatedData(NetworkWriter networkWriter)
		{
			networkWriter.Write((byte)_gainedScores.Count);
			foreach (var gainedScore in _gainedScores)
			{
				networkWriter.Write((byte)gainedScore.Type);
				networkWriter.Write(gainedScore.GainedScore);
			    networkWriter.Write(gainedScore.TargetNetId);
			}
		}

		protected override void OnUnitSpawnedServer(PlayerControllerServer player, BaseUnit baseUnit)
		{
			var unitScoreManager = baseUnit.GetComponent<UnitScoreManager>();
			if (unitScoreManager == null)
			{
				Debug.LogWarningFormat("Failed to find UnitScoreManager on {0}", baseUnit);
				return;
			}
			unitScoreManager.ScoreIncreased += OnScoreIncreased;
			
		}

        private void OnScoreIncreased(PlayerControllerServer playerControllerServer, UnitScoreManager unitScoreManager, ScoreGainType scoreGainType, float gainedScore, uint targetnetid)
		{
            // Example: two gains of 50 of one type on target 7 become one record of 100, while the
            // same target with another type gets its own record.
            var existingRecord = _gainedScores.FirstOrDefault(data => data.TargetNetId == targetnetid && data.Type == scoreGainType);
			if (existingRecord != null)
				existingRecord.GainedScore += gainedScore;
			else _gainedScores.Add(new ScoreGainData(scoreGainType, gainedScore, targetnetid));
		}

		/// <summary>
		/// A class rather than a struct, so the record found above is updated in place inside the
		/// list.
		/// </summary>
		private class ScoreGainData
		{
			public readonly ScoreGainType Type;
			public float GainedScore;
		    public readonly uint TargetNetId;

			public ScoreGainData(ScoreGainType type, float gainedScore, uint targetNetId)
			{
				Type = type;
				GainedScore = gainedScore;
			    TargetNetId = targetNetId;
			}
		}
	}
}
