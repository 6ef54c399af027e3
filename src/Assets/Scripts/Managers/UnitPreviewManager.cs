/*
 * Switches the client into a unit preview that tests one unit type with a chosen set of abilities,
 * and later switches back to the armory. Show records the unit and the full ability list. Once the
 * connecting message finishes, it sets the preview state, loads the game scene and hides the lobby
 * UI. Close runs CloseInternal as a coroutine, which unloads the scene at build index 2 and
 * restores the lobby UI. SpawnTrainingTarget creates a networked target for that preview.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using MideRel.Utils;
using Themes;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Managers
{
	public static class UnitPreviewManager
	{
		public static UnitType UnitToTest { get; private set; }

		public static AbilityType[] AbilitiesToTest { get; private set; }

		static UnitPreviewManager()
		{
			// Defaults to JetFighter until Show sets a value; AbilitiesToTest stays null until
			// then.
			UnitToTest = UnitType.JetFighter;
		}

		public static void Show(UnitType unit, AbilityType[] abilities)
		{
			if (GameManager.ClientState == ClientStateType.UnitPreview)
			{
				Debug.LogWarning("Change to unit preview called in unit preview!");
				return;
			}

			var fullAbilitiesToTestList = new List<AbilityType>(abilities);

			// insert builtin dynamic abilities into the list
			var builtinDynamicAbilities = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(unit).Where(metadata => metadata.IsBuiltin).ToList();
			foreach (var dynamicMetadata in builtinDynamicAbilities)
			{
				fullAbilitiesToTestList.Insert(dynamicMetadata.Slot, dynamicMetadata.Id);
			}

			UnitToTest = unit;
			AbilitiesToTest = fullAbilitiesToTestList.ToArray();

			// The client state changes only in the completion callback, so until the message is
			// done a second Show call still passes the guard.
			UI.Lobby.WaitingCanvas.ShowConnectingMessage().Done(() =>
			{
				GameManager.ClientState = ClientStateType.UnitPreview;
				Scenes.LoadScene(global::Types.CobraSceneType.Game);

				// hide armory ui
				MonoSingleton<Lobby.Armory.ArmoryUiManager>.instance.Hide();
				MonoSingleton<MetaTopBarUIManager>.instance.SetVisibility(false);
			});
		}

		/// <summary>
		/// Acts as a guard against running Close twice; it is non-null from the start of a close
		/// until CloseInternal finishes.
		/// </summary>
		private static Coroutine _closeUnitPreviewCoroutine;

		public static void Close()
		{
			if (_closeUnitPreviewCoroutine != null)
			{
				return;
			}

			if (GameManager.ClientState != ClientStateType.UnitPreview)
			{
				Debug.LogWarning("Close unit preview called when not in unit preview!");
				return;
			}

			_closeUnitPreviewCoroutine = JBMonoHelper.HelperGameObject.StartCoroutine(CloseInternal());
		}

		private static IEnumerator CloseInternal()
		{
			if (GameManager.ClientState != ClientStateType.UnitPreview)
			{
				Debug.LogWarning("Close unit preview called when not in unit preview!");
				yield break;
			}

			// set the active scene to the manager so that we don't create a new scene
			SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(1));

			// show connecting message since we are about to disconnect
			UI.Lobby.WaitingCanvas.ShowConnectingMessage();

			// The armory UI comes back only after the unload completes.
			yield return SceneManager.UnloadSceneAsync(2);

			// bring back the armory
			MonoSingleton<Lobby.Armory.ArmoryUiManager>.instance.ShowArmory(false);
			MonoSingleton<MetaTopBarUIManager>.instance.SetVisibility(true);

			MonoSingleton<UI.Lobby.WaitingCanvas>.instance.Close();
			GameManager.ClientState = ClientStateType.Regular;

			// Cleared last, so Close cannot be called again until the whole sequence has run.
			_closeUnitPreviewCoroutine = null;
		}
		
		public static global::World.TrainingTarget SpawnTrainingTarget(UnitType unitType, float lifeAmount = 5f)
		{
			// Monster unit types get a Bruiser prop; all others get a practice dummy. Either way
			// it is placed at a Bruiser spawn position.
			var cellType = unitType.IsMonsterUnitType() ? CellType.Bruiser : CellType.PracticeDummy;
			var prefab = ThemeResourceManager.GeneralSharedPropsResourceManager.GetPrefab(cellType).gameObject;

			var instantiatedObject = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
			var trainingTarget = instantiatedObject.GetComponent<global::World.TrainingTarget>();

			// Use a bruiser spawn location for the training target
			var position = BaseUnitSpawnManager.instance.GetSpawnPosition(UnitType.Bruiser);

			instantiatedObject.transform.rotation = Quaternion.identity;
			instantiatedObject.transform.position = position;
			
			NetworkServer.Spawn(instantiatedObject);

			// Life is set after NetworkServer.Spawn, with the faction chosen to match the unit
			// type being tested; the default life is 5.
			trainingTarget.Damageable.InitDynamicLife(unitType.IsMonsterUnitType() ? UnitMetaType.Monster : UnitMetaType.Army, lifeAmount);
			
			return trainingTarget;
		}
	}
}
