/*
 * Builds a level's segments at runtime from the SegmentData assets loaded from Resources, laying
 * their blocks end to end along the x axis under one container object. Init picks which spawn
 * authorities apply and creates the container. SpawnSegment then runs SpawnBlock, which spawns
 * terrain and then cells, yielding a frame after a set number of elements and reporting progress
 * through LoadSegmentProgressCallback. All state is static and shared: spawned segments, active
 * blocks, the running spawn position and the destroyed-block index. The Destroy methods and
 * DestroyAllSegments remove blocks from the oldest end, and a scene change away from build index 2
 * resets the state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.LevelDesign.Interfaces;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using MideRel.Extensions;
using RSG;
using Themes;
using Types;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Managers
{
	public static class SegmentManager
	{
		/// <summary>
		/// Resources path of the single material that ToggleWhiteCityMode puts on every renderer.
		/// </summary>
		private const string TEST_MODE_MATERIAL_PATH = "Themes/Shared/LevelDesign/Test Mode Material";

		/// <summary>
		/// Parent of every block Holder; created by Init and read by the visibility, renderer and
		/// white-city methods.
		/// </summary>
		private static GameObject _buildingContainer;
		private static bool _whiteCityEnabled;
		private static bool _isSegmentSpawned;

		/// <summary>
		/// One entry per SpawnSegment call, in spawn order; SpawnBlock always adds to the last
		/// entry.
		/// </summary>
		private static readonly List<Segment> _spawnedSegments = new List<Segment>();
		/// <summary>
		/// Blocks in spawn order, oldest first; the Destroy methods take blocks from this list, and
		/// removed blocks stay listed in _spawnedSegments.
		/// </summary>
		private static readonly List<Block> _activeBlocks = new List<Block>();
		private static readonly List<string> _activeSegmentsNames = new List<string>();
		private static List<SegmentData> _segmentDataList = new List<SegmentData>();

		/// <summary>
		/// Right edge, in scaled units, of the most recently laid-out block; each block advances it
		/// by its scaled width.
		/// </summary>
		private static float _currentBlockSpawnPosition;
		/// <summary>
		/// Elements spawned since the last yielded frame, counted across terrain and cells;
		/// SpawnSegment resets it.
		/// </summary>
		private static int _numberOfElementsPerFrameCounter;
		private static int _numberOfElementsPerFrameTarget;
		/// <summary>
		/// Index of the last laid-out block; it starts at 0, so the first block gets index 1.
		/// </summary>
		private static byte _currentBlockIndex;
		/// <summary>
		/// Authorities whose terrain and cells get spawned here; rebuilt by Init.
		/// </summary>
		private static readonly List<SpawnAuthorityType> _spawnAuthorityTypes = new List<SpawnAuthorityType>();

		/// <summary>
		/// Original shared materials of each renderer, saved while white-city mode is on so they
		/// can be put back.
		/// </summary>
		private static readonly Dictionary<MeshRenderer, Material[]> _defaultRendererMaterialsDictionary = new Dictionary<MeshRenderer, Material[]>();
		private static Material _whiteCityMaterial;
		private static float _loadPercentage;

		/// <summary>
		/// Runs once, on first use of the class: it hooks the scene change reset and loads the test
		/// material and all segment data up front.
		/// </summary>
		static SegmentManager()
		{
			SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
			_whiteCityMaterial = Resources.Load<Material>(TEST_MODE_MATERIAL_PATH);

			LoadSegmentsData();
		}

		public static event Action<float> LoadSegmentProgressCallback;

		public static List<SegmentData> SegmentDataList
		{
			get { return _segmentDataList; }
		}

		public static GameObject BuildingContainer
		{
			get { return _buildingContainer; }
		}

		public static int HighestSegmentLevel { get; private set; }
		public static string CurrentSegmentName { get; private set; }
		public static SegmentData CurrentSegmentData { get; private set; }
		public static float HighestSegmentDepth { get; private set; }
		public static float SegmentStartXPosition { get; private set; }
		public static List<string> ActiveSegmentsNames
		{
			get { return _activeSegmentsNames; }
		}

		public static bool IsSegmentSpawned
		{
			get { return _isSegmentSpawned; }
		}

		public static byte LastDestroyedBlockIndex { get; private set; }
		public static ushort BuildingIndexOffset { get; private set; }

		/// <summary>
		/// Leaving the scene with build index 2 wipes the session state. Objects are not destroyed
		/// here; only the references to them are dropped, and the progress event loses all
		/// subscribers.
		/// </summary>
		private static void SceneManagerOnActiveSceneChanged(Scene previousScene, Scene activeScene)
		{
			if (previousScene.buildIndex != 2)
			{
				return;
			}

			HighestSegmentLevel = 0;
			BuildingIndexOffset = 0;
			LastDestroyedBlockIndex = 0;

			_activeSegmentsNames.Clear();
			SegmentStartXPosition = 0;
			HighestSegmentDepth = 0;
			CurrentSegmentName = null;
			CurrentSegmentData = null;
			_buildingContainer = null;

			_spawnedSegments.Clear();
			_activeBlocks.Clear();

			_currentBlockSpawnPosition = 0;
			_numberOfElementsPerFrameCounter = 0;
			_numberOfElementsPerFrameTarget = 0;
			_isSegmentSpawned = false;
			LoadSegmentProgressCallback = null;
		}

		/// <summary>
		/// Resolves once the next SpawnSegment call finishes; 30f is passed as the limit of the
		/// wait.
		/// </summary>
		public static IPromise WhenSegmentSpawned()
		{
			return PromiseUtils.WaitForCondition(() => _isSegmentSpawned, 30f);
		}

		/// <summary>
		/// Active means the segment exists at that index and holds at least one block.
		/// </summary>
		private static bool IsSegmentActive(int segmentIndex)
		{
			return !(segmentIndex >= _spawnedSegments.Count || _spawnedSegments[segmentIndex].IsNull) && _spawnedSegments[segmentIndex].blocks.Count > 0;
		}

		private static bool IsSegmentActive(Segment segment)
		{
			return !segment.IsNull && segment.blocks.Count > 0;
		}

		private static bool IsSegmentSpawnAuthority(SpawnAuthorityType spawnAuthority)
		{
			return _spawnAuthorityTypes.Contains(spawnAuthority);
		}

		public static void AddSpawnAuthority(SpawnAuthorityType spawnAuthority)
		{
			_spawnAuthorityTypes.Add(spawnAuthority);
		}

		/// <summary>
		/// Must run before spawning, since SpawnBlock stops with an error while the container is
		/// null. A client spawns ClientOnly and ServerAndClient elements, and a server spawns
		/// ServerOnly and ServerAndClient. numberOfElementsPerFrame sets how many elements are
		/// spawned before each yielded frame.
		/// </summary>
		public static void Init(bool isServer, int numberOfElementsPerFrame = 0)
		{
			_spawnAuthorityTypes.Clear();
			AddSpawnAuthority(!isServer ? SpawnAuthorityType.ClientOnly : SpawnAuthorityType.ServerOnly);
			AddSpawnAuthority(SpawnAuthorityType.ServerAndClient);

			_buildingContainer = new GameObject("Segment Buildings");
			_numberOfElementsPerFrameTarget = numberOfElementsPerFrame;
		}

		private static void LoadSegmentsData()
		{
			_segmentDataList = Resources.LoadAll<SegmentData>("Segments").ToList();
		}

		/// <summary>
		/// Looks the segment up by asset name; an unknown name logs an error and ends without
		/// spawning anything.
		/// </summary>
		public static IEnumerator SpawnClientSegment(string segmentName)
		{
			SegmentData segmentToSpawn = _segmentDataList.Find(x => x.name == segmentName);

			if (segmentToSpawn == null)
			{
				Debug.LogErrorFormat("No segment was found with name: {0}", segmentName);
				yield break;
			}

			yield return SpawnSegment(segmentToSpawn);
		}

		/// <summary>
		/// Stores the last destroyed block index before any spawning, so SpawnBlock skips every
		/// block up to that index while still advancing the spawn position. The building index
		/// offset is passed on to NetworkedBuildingManager. Every name is resolved first, then the
		/// segments are spawned one after another in the given order.
		/// </summary>
		public static IEnumerator SpawnClientSegments(string[] activeSegmentsNames, byte lastDestroyedBlockIndex, ushort buildingIndexOffset)
		{
			List<SegmentData> segmentsToSpawn = new List<SegmentData>();

			LastDestroyedBlockIndex = lastDestroyedBlockIndex;
			NetworkedBuildingManager.Instance.SetClientBuildingIndexOffset(buildingIndexOffset);

			foreach (string activeSegmentName in activeSegmentsNames)
			{
				var segmentToSpawn = _segmentDataList.Find(x => x.name == activeSegmentName);
				segmentsToSpawn.Add(segmentToSpawn);
			}

			foreach (var segmentToSpawn in segmentsToSpawn)
			{
				yield return SpawnSegment(segmentToSpawn);
			}
		}

		/// <summary>
		/// Clears the spawned flag for the whole run. The segment is added to _spawnedSegments
		/// before any block, because SpawnBlock adds each block to the last entry. The start x is
		/// the current spawn position, which is the left edge of this segment.
		/// </summary>
		public static IEnumerator SpawnSegment(SegmentData segmentToSpawn)
		{
			_isSegmentSpawned = false;

			CurrentSegmentName = segmentToSpawn.name;
			CurrentSegmentData = segmentToSpawn;
			_activeSegmentsNames.Add(CurrentSegmentName);
			SegmentStartXPosition = _currentBlockSpawnPosition;
			_numberOfElementsPerFrameCounter = 0;

			Segment segment = new Segment
			{
				blocks = new List<Block>()
			};

			_spawnedSegments.Add(segment);

			// Returning here leaves the flag false, so a WhenSegmentSpawned caller keeps waiting
			// until its limit.
			if (segmentToSpawn.BlockData == null)
			{
				Debug.LogError("Could not locate all required blocks to create a segment. Please check the segment data object.");
				yield break;
			}

			// The theme is set first because SpawnSingleCell takes its prefabs from the current
			// theme's resource managers.
			ThemeManager.SetTheme(segmentToSpawn.BlockData.Theme);
			yield return SpawnBlock(segmentToSpawn.BlockData);

			// A server that is not also a client, with models disabled in its configuration,
			// strips every renderer and mesh filter under the container.
			if (!WelrenexNetworkManager.IsClient && StaticConfigurationManager.GameServerConfiguration.ModelsDisabled)
			{
				DestroySegmentRenderers();
			}

			// One extra frame passes before the flag is set, so the Destroy calls above, which
			// Unity runs at the end of the frame, have taken effect.
			yield return null;
			_isSegmentSpawned = true;
		}

		/// <summary>
		/// Turns every renderer under the container on or off, including renderers on inactive
		/// objects.
		/// </summary>
		private static void SetSegmentVisibility(bool isVisible)
		{
			var meshRenderers = BuildingContainer.GetComponentsInChildren<Renderer>(true);

			foreach (Renderer meshRenderer in meshRenderers)
			{
				meshRenderer.enabled = isVisible;
			}
		}

		private static void DestroySegmentRenderers()
		{
			var renderers = BuildingContainer.GetComponentsInChildren<Renderer>(true);

			foreach (Renderer renderer in renderers)
			{
				MeshFilter meshFilter = renderer.GetComponent<MeshFilter>();

				UnityEngine.Object.Destroy(meshFilter);
				UnityEngine.Object.Destroy(renderer);
			}
		}

		public static SegmentData GetSegment(string segmentName)
		{
			var foundSegment = _segmentDataList.FirstOrDefault(segment => segment.name == segmentName);

			if (foundSegment == null)
			{
				Debug.LogErrorFormat("No segment found with name: {0}", segmentName);
				return null;
			}

			return foundSegment;
		}

		/// <summary>
		/// Spawns each cell that matches the local authority, as a Zone or a Single cell; cells
		/// with any other layout still count toward the per-frame limit. Progress counts the
		/// terrain pieces as done: with 4 terrain pieces and 6 cells (10 elements), a yield after
		/// the cell at index 2 reports (2 + 4) / 10 = 0.6.
		/// </summary>
		private static IEnumerator SpawnCells(BlockData currentBlockData, Block currentBlock, int totalElementsCount)
		{
			foreach (CellData cell in currentBlockData.CellDataArray)
			{
				// The holder may have been destroyed, for example by DestroyBlock, while this
				// coroutine was waiting for a frame.
				if (currentBlock.Holder == null)
				{
					yield break;
				}

				var cellSpawnAuthority = CellData.GetSpawnAuthority(cell);

				if (!IsSegmentSpawnAuthority(cellSpawnAuthority))
				{
					continue;
				}

				if (cell.CellLayout == CellLayout.Zone)
				{
					SpawnZoneCell(cell, currentBlock);
				}
				else if (cell.CellLayout == CellLayout.Single)
				{
					SpawnSingleCell(cell, currentBlock);
				}

				_numberOfElementsPerFrameCounter++;

				if (ShouldResetCounterAndMoveToNextFrame())
				{
					_loadPercentage = (currentBlockData.CellDataArray.GetIndexOf(cell) + currentBlockData.TerrainDataArray.Length) / (float)totalElementsCount;
					LoadSegmentProgressCallback.SafeInvoke(_loadPercentage);
					yield return null;
				}
			}
		}

		/// <summary>
		/// Data sizes are scaled by 0.1. For example, width 200 gives 20; if the spawn position was
		/// 0 it becomes 20, and the block centre is x = 20 - 20 / 2 = 10. The position and index
		/// advance even when the block is skipped, so the blocks that are spawned still land in
		/// their usual places.
		/// </summary>
		private static IEnumerator SpawnBlock(BlockData blockData)
		{
			float scaledBlockWidth = blockData.Width * .1f;
			float scaledBlockDepth = blockData.Depth * .1f;
			_currentBlockSpawnPosition += scaledBlockWidth;
			_currentBlockIndex++;

			// Blocks at or below the last destroyed index are skipped; a late-joining client uses
			// this to leave out blocks already destroyed.
			if (LastDestroyedBlockIndex >= _currentBlockIndex)
			{
				yield break;
			}

			// The block records the building manager's current index at spawn time;
			// DestroyLastBlock and DestroyBlock later copy it into BuildingIndexOffset.
			Block currentBlock = new Block
			{
				Index = _currentBlockIndex,
				BlockGameobjects = new List<GameObject>(),
				Position = new Vector3(_currentBlockSpawnPosition - scaledBlockWidth / 2, 0f),
				Depth = scaledBlockDepth,
				Width = scaledBlockWidth,
				Holder = new GameObject(blockData.Name),
				BuildingIndexOffset = NetworkedBuildingManager.Instance.CurrentBuildingIndex
			};

			// The block is registered in both lists before the container check, so it is tracked
			// even if it gets no children.
			_activeBlocks.Add(currentBlock);

			_spawnedSegments.Last().blocks.Add(currentBlock);

			if (currentBlock.Holder == null)
			{
				Debug.LogErrorFormat("Error spawning block because holder gameObject is Null, Block Index: {0}", currentBlock.Index);
				yield break;
			}

			if (_buildingContainer == null)
			{
				Debug.LogErrorFormat("Error spawning block because building container gameObject is null, Block Index: {0}", currentBlock.Index);
				yield break;
			}

			currentBlock.Holder.transform.position = currentBlock.Position;
			currentBlock.Holder.transform.SetParent(_buildingContainer.transform);

			// The total covers both arrays and is the denominator of the progress values reported
			// by SpawnTerrain and SpawnCells.
			var totalElementsCount = blockData.TerrainDataArray.Length + blockData.CellDataArray.Length;

			yield return SpawnTerrain(blockData.TerrainDataArray, currentBlock, totalElementsCount);
			yield return SpawnCells(blockData, currentBlock, totalElementsCount);
		}

		/// <summary>
		/// Chooses the prefab source by cell type: city props, buildings and rifts come from the
		/// current theme, and every other type comes from the general shared props.
		/// </summary>
		private static void SpawnSingleCell(CellData cell, Block currentBlock)
		{
			var currentCellPosition = cell.LocalPosition;
			GameObject prefab;

			if (cell.Type == CellType.CityProp)
			{
				prefab = ThemeManager.ThemeResourceManager.CityPropsResourceManager.GetPrefab(cell.CityPropType).gameObject;
			}
			else if (cell.Type == CellType.Building)
			{
				prefab = ThemeManager.ThemeResourceManager.BuildingResourceManager.GetPrefab(cell.BuildingType).gameObject;
			}
			else if (cell.Type == CellType.Rift)
			{
				prefab = ThemeManager.ThemeResourceManager.RiftResourceManager.GetPrefab(cell.RiftType).gameObject;
			}
			else
			{
				prefab = ThemeResourceManager.GeneralSharedPropsResourceManager.GetPrefab(cell.Type).gameObject;
			}

			if (prefab == null)
			{
				Debug.LogErrorFormat("No prefab found with provided type: {0}", cell.Type);
				return;
			}

			SpawnCell(currentCellPosition, cell, prefab, currentBlock);
		}

		/// <summary>
		/// Each terrain piece starts from a copy of its TerrainLogic object when one is set,
		/// otherwise from an empty object. It gets its own copy of the shared mesh plus the shared
		/// materials, is placed in the block's local space, and Init runs on any CobraTerrainLogic
		/// it carries. A yield after the piece at index 3 of 10 total elements reports 0.3.
		/// </summary>
		private static IEnumerator SpawnTerrain(CobraTerrainData[] terrainDataArray, Block currentBlock, int totalElementsCount)
		{
			if (terrainDataArray == null || terrainDataArray.Length == 0)
			{
				yield break;
			}

			foreach (CobraTerrainData meshVerticesData in terrainDataArray)
			{
				if (currentBlock.Holder == null)
				{
					yield break;
				}

				if (!IsSegmentSpawnAuthority(meshVerticesData.SpawnAuthorityType))
				{
					continue;
				}

				var terrainGameobject = meshVerticesData.TerrainLogic ? UnityEngine.Object.Instantiate(meshVerticesData.TerrainLogic.gameObject) : new GameObject("TerrainGameobject");

				MeshFilter meshFilter = terrainGameobject.AddComponent<MeshFilter>();
				MeshRenderer meshRenderer = terrainGameobject.AddComponent<MeshRenderer>();

				terrainGameobject.transform.SetParent(currentBlock.Holder.transform);
				terrainGameobject.transform.localPosition = meshVerticesData.Position;
				terrainGameobject.transform.rotation = meshVerticesData.Rotation;
				meshFilter.sharedMesh = UnityEngine.Object.Instantiate(meshVerticesData.MeshVerticesData.SharedMesh);
				meshRenderer.sharedMaterials = meshVerticesData.MeshVerticesData.SharedMaterials;

				var terrainLogic = terrainGameobject.GetComponent<CobraTerrainLogic>();

				if (terrainLogic)
				{
					terrainLogic.Init();
				}

				currentBlock.BlockGameobjects.Add(terrainGameobject);

				_numberOfElementsPerFrameCounter++;

				if (ShouldResetCounterAndMoveToNextFrame())
				{
					_loadPercentage = terrainDataArray.GetIndexOf(meshVerticesData)/(float)totalElementsCount;
					LoadSegmentProgressCallback.SafeInvoke(_loadPercentage);
					yield return null;
				}
			}
		}

		/// <summary>
		/// Zone cells are not prefab instances: an empty object with a ZoneDataDummy builds and
		/// spawns its own contents from the zone settings, scaled by 0.1 like the other cells.
		/// </summary>
		private static void SpawnZoneCell(CellData cellData, Block block)
		{
			var zoneGameobject = new GameObject("ZoneGO");

			zoneGameobject.transform.SetParent(block.Holder.transform);
			zoneGameobject.transform.localPosition = cellData.LocalPosition;
			zoneGameobject.transform.localRotation = cellData.LocalRotation;
			zoneGameobject.transform.localScale = cellData.LocalScale * .1f;

			var zoneDataDummy = zoneGameobject.AddComponent<ZoneDataDummy>();

			zoneDataDummy.CreateCells(cellData.Type, cellData.DestructionValueType, cellData.ZoneDepthOutline, cellData.ZoneWidthOutline, cellData.ZoneNumberOfStrips, cellData.ZoneSeed, cellData.FillZone, false, cellData.ZoneNumberOfEmptyCells, cellData.ZoneElements);
			zoneDataDummy.SpawnCells(cellData.Health, cellData.UnitMetaType);

			block.BlockGameobjects.Add(zoneGameobject);
		}

		/// <summary>
		/// The temporary holder sits at the cell position, and the instance is offset by half its
		/// scaled size in x and z. Rotating the holder therefore turns the cell about its corner at
		/// that position, not about its centre. For scale (40, y, 20) the local scale is (4, y*0.1,
		/// 2) and the offset is (2, 0, 1). The instance then moves to the block Holder, keeping its
		/// world pose, and the holder is destroyed.
		/// </summary>
		private static void SpawnCell(Vector3 currentCellPosition, CellData cell, GameObject prefabToSpawn, Block block)
		{
			GameObject tempHolderGameObject = new GameObject("TempHolderGO");

			tempHolderGameObject.transform.SetParent(block.Holder.transform);
			tempHolderGameObject.transform.localPosition = currentCellPosition;

			GameObject cellToSpawn = UnityEngine.Object.Instantiate(prefabToSpawn, Vector3.zero, Quaternion.identity);

			cellToSpawn.transform.SetParent(tempHolderGameObject.transform);
			cellToSpawn.transform.localScale = cell.LocalScale * .1f;
			cellToSpawn.transform.localPosition = new Vector3(cellToSpawn.transform.localScale.x / 2, 0f, cellToSpawn.transform.localScale.z / 2);

			tempHolderGameObject.transform.localRotation = cell.LocalRotation;
			cellToSpawn.transform.SetParent(block.Holder.transform);

			UnityEngine.Object.Destroy(tempHolderGameObject);

			block.BlockGameobjects.Add(cellToSpawn);

			// Network spawning comes last, so the object is fully set up before
			// NetworkServer.Spawn.
			TryInitializeDamageable(cellToSpawn, cell);
			TrySetupBuilding(cellToSpawn, cell);
			TryRegisterSpawnable(cellToSpawn);
			TrySetIndexForObject(cellToSpawn, cell);
			TrySpawnServerObject(cellToSpawn);
		}

		private static void TrySetIndexForObject(GameObject cellToSpawn, CellData cell)
		{
			var indexedObject = cellToSpawn.GetComponent<IIndexedObject>();

			if (indexedObject == null)
			{
				return;
			}

			indexedObject.Setup(cell.SortedIndex);
		}

		private static void TryRegisterSpawnable(GameObject cellToSpawn)
		{
			BaseSpawnable baseSpawnable = cellToSpawn.GetComponent<BaseSpawnable>();

			if (baseSpawnable == null)
			{
				return;
			}
			
			UnitManager.RegisterSpawnable(baseSpawnable);
		}

		/// <summary>
		/// Only objects with a NetworkIdentity are network-spawned, and only when running as
		/// server.
		/// </summary>
		private static void TrySpawnServerObject(GameObject cellToSpawn)
		{
			bool hasIdentity = (cellToSpawn.GetComponent<NetworkIdentity>() != null);

			if (!hasIdentity || !WelrenexNetworkManager.IsServer)
			{
				return;
			}

			NetworkServer.Spawn(cellToSpawn);
		}

		/// <summary>
		/// A cell health of zero or less leaves the Damageable as the prefab configured it.
		/// </summary>
		private static void TryInitializeDamageable(GameObject cellToSpawn, CellData cell)
		{
			Damageable damageable = cellToSpawn.GetComponent<Damageable>();

			if (damageable == null || cell.Health <= 0)
			{
				return;
			}
				
			damageable.InitDynamicLife(cell.UnitMetaType, cell.Health);
		}

		private static void TrySetupBuilding(GameObject cellToSpawn, CellData cell)
		{
			Building building = cellToSpawn.GetComponent<Building>();

			if (building == null)
			{
				return;
			}

			TryInitializeDestructionValueForBuilding(building, cell);
			TryRegisterBuilding(building);
		}

		private static void TryInitializeDestructionValueForBuilding(Building building, CellData cell)
		{
			if (building == null)
			{
				return;
			}

			building.SetDestructionValueType(cell.DestructionValueType);
		}

		/// <summary>
		/// Only buildings without a NetworkIdentity are registered with NetworkedBuildingManager;
		/// networked buildings go through TrySpawnServerObject.
		/// </summary>
		private static void TryRegisterBuilding(Building building)
		{
			if (building == null)
			{
				return;
			}

			bool hasIdentity = (building.GetComponent<NetworkIdentity>() != null);

			if (hasIdentity)
			{
				return;
			}

			NetworkedBuildingManager.Instance.RegisterBuilding(building);
		}

		/// <summary>
		/// Destroys the block's spawned children and then its holder. The Block value stays in
		/// _spawnedSegments, and its Holder reads as null once Unity has destroyed it.
		/// </summary>
		private static void DestroyBlockGameobjects(Block blockToDestroy)
		{
			foreach (GameObject blockGameobject in blockToDestroy.BlockGameobjects)
			{
				UnityEngine.Object.Destroy(blockGameobject);
			}

			UnityEngine.Object.Destroy(blockToDestroy.Holder);
		}

		/// <summary>
		/// Removes the oldest active block and records its index, so later spawns skip it.
		/// BuildingIndexOffset then comes from the next oldest block, if one is left.
		/// </summary>
		public static void DestroyLastBlock()
		{
			if (_activeBlocks.Count == 0)
			{
				Debug.LogWarning("Tried to destroy block but there are no active blocks left.");
				return;
			}

			Block lastBlock = _activeBlocks.First();
			DestroyBlockGameobjects(lastBlock);

			LastDestroyedBlockIndex = lastBlock.Index;
			_activeBlocks.Remove(lastBlock);

			if (_activeBlocks.Count == 0)
			{
				Debug.LogWarning("There are no active blocks left. Can't set next building index offset.");
				return;
			}

			BuildingIndexOffset = _activeBlocks.First().BuildingIndexOffset;
		}

		/// <summary>
		/// Returns the index of the oldest active block, or 0 when none is left.
		/// </summary>
		public static byte GetLastBlockIndex()
		{
			if (_activeBlocks.Count == 0)
			{
				Debug.LogWarning("Tried to destroy block but there are no active blocks left.");
				return 0;
			}

			return _activeBlocks.First().Index;
		}

		/// <summary>
		/// Destroys the active block with the given index. BuildingIndexOffset is then taken from
		/// the block with the next index, and is left unchanged if that block is not active.
		/// </summary>
		public static void DestroyBlock(byte blockIndex)
		{
			if (_activeBlocks.Count == 0)
			{
				Debug.LogWarningFormat("Tried to destroy block but there are no active blocks left. Game State is: {0}", CobraStateMachine.Instance.GameState);
				return;
			}

			// Find returns default(Block) when nothing matches; its Holder is null, so IsNull
			// catches the miss.
			var blockToDestroy = _activeBlocks.Find(targetBlock => targetBlock.Index == blockIndex);

			if (blockToDestroy.IsNull)
			{
				Debug.LogWarningFormat("Tried to find block to destroy with index: {0} but it doesn't exist. Game State is: {1}", blockIndex, CobraStateMachine.Instance.GameState);
				return;
			}

			DestroyBlockGameobjects(blockToDestroy);

			LastDestroyedBlockIndex = blockToDestroy.Index;
			_activeBlocks.Remove(blockToDestroy);

			if (_activeBlocks.Count == 0)
			{
				Debug.LogWarning("There are no active blocks left. Can't set next building index offset.");
				return;
			}

			var nextBlockIndex = (byte)(blockIndex + 1);
			var nextBlock = _activeBlocks.Find(targetBlock => targetBlock.Index == nextBlockIndex);

			if (nextBlock.IsNull)
			{
				Debug.LogWarningFormat("Tried to find next block with index: {0} but it doesn't exist.", nextBlockIndex);
				return;
			}

			BuildingIndexOffset = nextBlock.BuildingIndexOffset;
		}

		/// <summary>
		/// Destroys every active block and resets the spawn state so the next segment starts again
		/// at x = 0 with block index 1. White-city mode is switched off without restoring
		/// materials, since the renderers are being destroyed.
		/// </summary>
		public static void DestroyAllSegments()
		{
			Debug.Log("Destroying all segments");

			foreach (Block block in _activeBlocks)
			{
				DestroyBlockGameobjects(block);
			}

			_whiteCityEnabled = false;
			_isSegmentSpawned = false;

			CurrentSegmentData = null;
			CurrentSegmentName = null;
			_spawnedSegments.Clear();
			_activeBlocks.Clear();
			_activeSegmentsNames.Clear();
			BuildingIndexOffset = 0;
			LastDestroyedBlockIndex = 0;
			_numberOfElementsPerFrameCounter = 0;
			_currentBlockIndex = 0;
			HighestSegmentDepth = 0f;
			_currentBlockSpawnPosition = 0f;
		}

		/// <summary>
		/// Returns the first block of the most recent segment, or null when there is no segment or
		/// it holds no blocks.
		/// </summary>
		public static Block? GetActiveSegmentFirstBlock()
		{
			if (_spawnedSegments.Count == 0)
			{
				return null;
			}

			if (!IsSegmentActive(_spawnedSegments.Last()))
			{
				return null;
			}

			return _spawnedSegments.Last().blocks.First();
		}

		public static Block? GetActiveSegmentLastBlock()
		{
			if (_spawnedSegments.Count == 0 || !IsSegmentActive(_spawnedSegments.Last()))
			{
				return null;
			}

			return _spawnedSegments.Last().blocks.Last();
		}

		public static Block? GetFirstBlock()
		{
			if (_activeBlocks.Count == 0)
			{
				return null;
			}

			return _activeBlocks.First();
		}

		public static Block? GetLastBlock()
		{
			if (_activeBlocks.Count == 0)
			{
				return null;
			}

			return _activeBlocks.Last();
		}

		/// <summary>
		/// Depth is the largest block depth across all spawned segments, including blocks already
		/// destroyed, and it never drops below the highest value stored since the last reset.
		/// </summary>
		public static float GetSegmentDepth()
		{
			if (_spawnedSegments.Count == 0)
			{
				return 0;
			}

			List<float> blockDepths = new List<float>();

			foreach (Segment segment in _spawnedSegments)
			{
				foreach (Block block in segment.blocks)
				{
					blockDepths.Add(block.Depth);
				}
			}

			var maxDepth = Mathf.Max(blockDepths.ToArray());
			HighestSegmentDepth = Mathf.Max(HighestSegmentDepth, maxDepth);

			return HighestSegmentDepth;
		}

		/// <summary>
		/// Length runs from the left edge of the first block to the right edge of the last block.
		/// For example, a block at x 10 with width 20 and one at x 50 with width 20 give 60 - 0 =
		/// 60. Infinity is returned when there is no active segment.
		/// </summary>
		public static float GetLastSegmentLength()
		{
			if (_spawnedSegments.Count == 0 || !IsSegmentActive(_spawnedSegments.Last()))
			{
				return Mathf.Infinity;
			}

			var firstBlock = _spawnedSegments.Last().blocks.First();
			var lastBlock = _spawnedSegments.Last().blocks.Last();

			var firstBlockStartX = firstBlock.Position.x - firstBlock.Width / 2;
			var lastBlockEndX = lastBlock.Position.x + lastBlock.Width / 2;
			var segmentLength = lastBlockEndX - firstBlockStartX;

			return segmentLength;
		}

		/// <summary>
		/// The same measure over all active blocks, which can span several segments.
		/// </summary>
		public static float GetAllActiveSegmentsLength()
		{
			var firstBlock = GetFirstBlock();
			var lastBlock = GetLastBlock();

			if (!firstBlock.HasValue || !lastBlock.HasValue)
			{
				return Mathf.Infinity;
			}

			var firstBlockStartX = firstBlock.Value.Position.x - firstBlock.Value.Width / 2;
			var lastBlockEndX = lastBlock.Value.Position.x + lastBlock.Value.Width / 2;
			var segmentLength = lastBlockEndX - firstBlockStartX;

			return segmentLength;
		}

		/// <summary>
		/// The midpoint of the same edges; for the example above, (0 + 60) / 2 = 30.
		/// </summary>
		public static float GetLastSegmentMiddlePosition()
		{
			if (_spawnedSegments.Count == 0 || !IsSegmentActive(_spawnedSegments.Last()))
			{
				return 0;
			}

			var firstBlock = _spawnedSegments.Last().blocks.First();
			var lastBlock = _spawnedSegments.Last().blocks.Last();

			var firstBlockStartX = firstBlock.Position.x - firstBlock.Width / 2;
			var lastBlockEndX = lastBlock.Position.x + lastBlock.Width / 2;
			var segmentMiddlePosition = (firstBlockStartX + lastBlockEndX) / 2;

			return segmentMiddlePosition;
		}

		/// <summary>
		/// With the default target of 0, every element triggers a yield. With a target of 5, a
		/// yield follows every fifth element.
		/// </summary>
		private static bool ShouldResetCounterAndMoveToNextFrame()
		{
			if (_numberOfElementsPerFrameCounter < _numberOfElementsPerFrameTarget)
			{
				return false;
			}

			_numberOfElementsPerFrameCounter = 0;
			return true;
		}

		/// <summary>
		/// Needs a loaded material and a container that has children, or nothing changes. Switching
		/// on saves each renderer's materials and puts the single test material in their place;
		/// switching off restores the saved sets. Renderers whose parent has a Rift are left alone
		/// both ways.
		/// </summary>
		public static void ToggleWhiteCityMode()
		{
			if (_whiteCityMaterial == null || _buildingContainer == null || _buildingContainer.transform.childCount == 0)
			{
				return;
			}

			_whiteCityEnabled = !_whiteCityEnabled;

			if (_whiteCityEnabled)
			{
				_defaultRendererMaterialsDictionary.Clear();
			}

			var meshRenderers = _buildingContainer.GetComponentsInChildren<MeshRenderer>(true);

			foreach (MeshRenderer meshRenderer in meshRenderers)
			{
				if (meshRenderer.transform.parent != null && meshRenderer.transform.parent.GetComponent<Rift>())
				{
					continue;
				}

				if (_whiteCityEnabled)
				{
					_defaultRendererMaterialsDictionary.Add(meshRenderer, meshRenderer.sharedMaterials);
					meshRenderer.sharedMaterial = _whiteCityMaterial;
				}
				else
				{
					if (_defaultRendererMaterialsDictionary.ContainsKey(meshRenderer))
					{
						meshRenderer.sharedMaterials = _defaultRendererMaterialsDictionary[meshRenderer];
					}
				}
			}
		}

		/// <summary>
		/// A value type, so copies share the same Holder and BlockGameobjects list. IsNull is true
		/// for default(Block) and once the holder is destroyed.
		/// </summary>
		public struct Block
		{
			public byte Index;
			public GameObject Holder;
			public Vector3 Position;
			public List<GameObject> BlockGameobjects;
			public float Depth;
			public float Width;
			public ushort BuildingIndexOffset;
			public bool IsNull
			{
				get { return Holder == null; }
			}
		}

		/// <summary>
		/// Blocks are added to the list held in this struct, so every copy sees the same blocks.
		/// </summary>
		public struct Segment
		{
			public List<Block> blocks;
			public bool IsNull
			{
				get { return blocks.IsNullOrEmpty(); }
			}
		}
	}
}
