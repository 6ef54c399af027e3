/*
 * Objective completed by destroying a share of the city's building score. Shared init needs
 * SetupGameObjectiveData to have run first. It finds every Building once, gives each its
 * configured destruction value, and picks an active target based on the client state. On the
 * server, the configured step fractions become absolute score thresholds. Destroyed buildings and
 * killed non-monster units add to a running total, which is reported as progress toward the last
 * threshold and advances a step each time a threshold is passed.
 */
using System;
using System.Collections;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Game.Data;
using System.Linq;
using MideRel.Extensions;
using MideRel.Utils;
using Types;
using UnityEngine;

namespace Assets.Scripts.Game.Objectives
{
	public class DestroyCityGameObjective : BaseGameObjective<DestroyCityObjectiveData>
	{
		private float _currentDestruction;
		private float[] _targetDestructionValues;
		private Building[] _buildings;
		private int _currentStep;

		public int CurrentStep { get { return _currentStep; } }
		public int MaxSteps { get { return GameObjectiveData.DestructionPercentage.Length; } }
		
		public override void SetupGameObjectiveData(BaseGameObjectiveData gameObjectiveData)
		{
			GameObjectiveData = gameObjectiveData as DestroyCityObjectiveData;
		}

		protected override void SharedInternalInit()
		{
			base.SharedInternalInit();
			TrySetBuildingDestructionValues();
			SetActiveTarget();
			_currentStep = 0;
		}

		public void DestroyAllBuildings()
		{
			JBMonoHelper.HelperGameObject.StartCoroutine(DestroyAllBuildingsRecursively());
		}

		/// <summary>
		/// Kills every building and waits for the end of the frame after indices 0, 10, 20 and so
		/// on, to spread the work. With 25 buildings, index 0 goes alone, then 1 to 10, 11 to 20,
		/// and 21 to 24.
		/// </summary>
		private IEnumerator DestroyAllBuildingsRecursively()
		{
			for (int buildingIndex = 0; buildingIndex < _buildings.Length; buildingIndex++)
			{
				_buildings[buildingIndex].Damageable.Kill(false);
				if (buildingIndex % 10 == 0)
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}

		private void SetActiveTarget()
		{
			switch (GameManager.ClientState)
			{
				case ClientStateType.Regular:
					SetObjectiveTargetForGame();
					break;
				case ClientStateType.Tutorial:
					SetObjectiveTargetForTutorial();
					break;
				case ClientStateType.UnitPreview:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void SetObjectiveTargetForGame()
		{
			// With no DefensePoint in the scene, the lookup returns null and reading transform
			// throws.
			ActiveTarget = UnityEngine.Object.FindObjectOfType<DefensePoint>().transform;
		}

		private void SetObjectiveTargetForTutorial()
		{
			Building[] allBuildings = UnityEngine.Object.FindObjectsOfType<Building>();
			if (allBuildings.IsNullOrEmpty())
			{
				throw new Exception("Failed to find any buildings!");
			}

			var heroBuildings = allBuildings.Where(building => building.DestructionValueType == DestructionValueType.Hero).ToArray();
			if (heroBuildings.IsNullOrEmpty())
			{
				throw new Exception("Failed to find any Hero buildings");
			}

			ActiveTarget = heroBuildings[UnityEngine.Random.Range(0, heroBuildings.Length)].transform;
		}

		protected override void InternalInitServer()
		{
			base.InternalInitServer();
			if (GameObjectiveData == null)
			{
				throw new Exception("GameObjectiveData is null");
			}

			if (_buildings == null)
			{
				throw new Exception("Buildings array was not set");
			}
			
			// Example: a total of 200 with fractions {0.25, 0.5, 1} gives thresholds {50, 100,
			// 200}; the last threshold is the progress denominator.
			float totalBuildingsScore = _buildings.Sum(building => building.DestructionValue);
			_targetDestructionValues = GameObjectiveData.DestructionPercentage.Select(stepPercentage => stepPercentage * totalBuildingsScore).ToArray();

			Building.BuildingDestroyedOnServerGlobally += OnBuildingDestroyedOnServer;
			UnitManager.UnitKilled += OnUnitKilledOnServer;
		}
		
		private void TrySetBuildingDestructionValues()
		{
			// Runs only once; a repeated init keeps the first building array and its values.
			if (_buildings != null)
			{
				return;
			}
			_buildings = UnityEngine.Object.FindObjectsOfType<Building>();
			if (_buildings == null || _buildings.Length == 0)
			{
				throw new Exception("Failed to find any buildings!");
			}

			// FirstOrDefault yields null when there is no Normal entry, and reading Value then
			// throws, so the list must contain one.
			float normalDestructionValue = GameObjectiveData.DestructionValueDataList.FirstOrDefault(data => data.Type == DestructionValueType.Normal).Value;
			for (var i = 0; i < _buildings.Length; i++)
			{
				var building = _buildings[i];
				if (building.DestructionValueType == DestructionValueType.None)
				{
					continue;
				}

				var data = GameObjectiveData.DestructionValueDataList.FirstOrDefault(data1 => building.DestructionValueType == data1.Type);
				if (data == null)
				{
					continue;
				}
				// The second argument is this type's value relative to Normal; for example, 30
				// against 10 gives 3.
				building.SetDestructionValue(data.Value, data.Value / normalDestructionValue);
			}
		}

		private void OnUnitKilledOnServer(UnitMetaType unitMetaType)
		{
			if (unitMetaType == UnitMetaType.Monster)
			{
				return;
			}
			
			// Each non-monster kill adds a fixed share of the final threshold; for example, 0.02
			// of 200 adds 4.
			float destructionDelta = GlobalConfigManager.instance.UnitKilledDestructionPercentage * _targetDestructionValues.Last();
			_currentDestruction += destructionDelta;
			CalculateDestructionProgression();
		}

		private void OnBuildingDestroyedOnServer(Building building)
		{
			_currentDestruction += building.DestructionValue;
			CalculateDestructionProgression();
		}

		private void CalculateDestructionProgression()
		{
			float progress = _currentDestruction / _targetDestructionValues.Last();
			// Progress is reported only below 1; reaching the final threshold is signalled by the
			// last step instead.
			if (progress < 1)
			{
				CallObjectiveProgress(progress);
			}

			// Can pass several thresholds at once: going from 40 to 120 against {50, 100, 200}
			// raises steps 1 and 2 of 3, then stops at 200. The loop halts at the first threshold
			// not yet reached.
			while (_currentStep < _targetDestructionValues.Length && _targetDestructionValues[_currentStep] <= _currentDestruction)
			{
				_currentStep++;
				CallObjectiveComplete(_currentStep, _targetDestructionValues.Length);
			}
		}

		protected override void InternalEndServer()
		{
			base.InternalEndServer();
			Building.BuildingDestroyedOnServerGlobally -= OnBuildingDestroyedOnServer;
			UnitManager.UnitKilled -= OnUnitKilledOnServer;
		}
	}
}
