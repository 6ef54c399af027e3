/*
 * Scene tool that bakes A* grid graphs for level segments, saves them as byte assets under
 * Resources/Graphs, and loads them back for inspection. Export runs as coroutines. For each
 * segment it clears graphs and scene roots, waits a frame for destruction, spawns the segment and
 * sets influence-map bounds from its blocks. It then requests graphs for the unit prefabs and
 * serializes whatever graphs AstarPath holds. ExportOne also writes a second, CLIENT_-prefixed
 * file holding only Humvee graphs. Import deserializes a saved file, respawns the segment and
 * shifts its buildings to line up with the loaded grid.
 */
using Assets.Scripts.AI;
using Assets.Scripts.AI.Influence_Maps;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Managers;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Pathfinding;
using Pathfinding.Serialization;
using System.Collections;
using System.Linq;
using System.IO;
using Path = System.IO.Path;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;


/// <summary>
/// Helper class to create/import/export AStar graphs to file
/// </summary>
public class GraphBake : MonoBehaviour
{
    /// <summary>
    /// Shared by export and both import paths, so the client file name matches on both sides.
    /// </summary>
    public const string CLIENT_PREFIX = "CLIENT_";


    /// <summary>
    /// UI scrollbar to display progress
    /// </summary>
    public Scrollbar Progress;
    [Tooltip("This is the segment difficulty input field"), SerializeField]
    private InputField SegmentName;
    [Tooltip("The network manager"), SerializeField]
    private NetworkManager _manager;
    /// <summary>
    /// Absolute path inside the project's Assets/Resources folder. Export writes here with
    /// System.IO, while import reads the same files through Resources.Load using only
    /// GraphResourceDir.
    /// </summary>
    private string GraphDir { get { return ResourcesDir + GraphResourceDir; } }
    private string ResourcesDir { get { return Application.dataPath + "/Resources/"; } }
    private string SegmentResourceDir { get { return "Segments/"; } }
    /// <summary>
    /// Import takes the name from the input field, while export uses the name of the SegmentData
    /// being processed.
    /// </summary>
    private string GraphResourceForImport { get { return SegmentName.text; } }
    private string GraphResourceForExport { get { return _currentSegmentData.name; } }
    private static string GraphResourceDir { get { return "Graphs/"; } }
    private string UnitsDir { get { return ResourcesDir + "Units/"; } }
    private Bounds _activeGameBounds;
    private SegmentData _currentSegmentData;
    public void Awake()
    {
        // The server is started as soon as the tool wakes, before any export or import is
        // triggered.
        _manager.StartServer();
    }


    /// <summary>
    /// Export all segments to data
    /// </summary>
    public void ExportAll()
    {
        StartCoroutine(ExportAllInternal());
    }

    /// <summary>
    /// Export the segment named in the segment input field
    /// </summary>
    public void ExportOne()
    {
        StartCoroutine(ExportOneInternal(SegmentName.text));
    }


    private IEnumerator ExportAllInternal()
    {
        // Scene cleanup comes before asset loading. The following yield lets Unity finish deferred
        // destruction before unused assets are unloaded.
        SegmentManager.DestroyAllSegments();

        Progress.size = 0f;
        yield return null;
        Resources.UnloadUnusedAssets();
        var segmentData = Resources.LoadAll<SegmentData>(SegmentResourceDir);
        // Only segments flagged ShouldGenerateGraph are baked, and this path writes only the
        // server file, never a CLIENT_ one.
        var validSegmentDatas = segmentData.Where(data => data.ShouldGenerateGraph).ToArray();
        for (int segmentIndex = 0; segmentIndex < validSegmentDatas.Length; segmentIndex++)
        {
            _currentSegmentData = validSegmentDatas[segmentIndex];
            yield return null;
            // Graphs are removed before scene objects, so no graph from the previous segment is
            // exported with the next one.
            ClearGraph();
            ClearSegment();
            SegmentManager.DestroyAllSegments();

            // Object.Destroy takes effect at the end of the frame, so this yield keeps the old
            // segment's objects out of the new segment's load.
            yield return null;
            yield return LoadSegment();
            CreateGraphs();
            ExportGraphInternal(GraphResourceForExport, string.Empty);
            // Progress after each finished segment. For example, after the second of four segments
            // the bar reads 2/4 = 0.5.
            Progress.size = (segmentIndex + 1) / (float)validSegmentDatas.Length;
            yield return null;
        }
    }

    /// <summary>
    /// Runs one iteration of ExportAllInternal's pipeline for a single named segment. It then adds
    /// a second pass that clears the graphs and writes the client file.
    /// </summary>
    private IEnumerator ExportOneInternal(string segmentName)
    {
        string targetSegmentPath = string.Format("{0}{1}", SegmentResourceDir, segmentName);
        SegmentManager.DestroyAllSegments();
        Progress.size = 0f;
        yield return null;
        Resources.UnloadUnusedAssets();
        _currentSegmentData = Resources.Load<SegmentData>(targetSegmentPath);

        // A missing SegmentData ends the coroutine before anything is cleared or written.
        if (_currentSegmentData == null)
        {
            Debug.LogErrorFormat("No SegmentData with name: {0}", segmentName);
            yield break;
        }

        yield return null;
        ClearGraph();
        ClearSegment();
        yield return null;
        Progress.size = 0.5f;
        yield return LoadSegment();
        CreateGraphs();
        ExportGraphInternal(GraphResourceForExport, string.Empty);

        // Server graphs are removed first so the client file holds only the graphs requested by
        // CreateClientGraphs.
        ClearGraph();

        CreateClientGraphs();
        ExportGraphInternal(GraphResourceForExport, CLIENT_PREFIX);

        Progress.size = 1f;
        yield return null;
    }

    /// <summary>
    /// Spawns _currentSegmentData, then passes the segment's bounds to the influence maps. It is
    /// awaited before CreateGraphs, so the bounds are set before any graph is requested.
    /// </summary>
    private IEnumerator LoadSegment()
    {
        const int FAKE_BLUE_PRINT_COST = 100;
        Debug.Log("Loading Segment");
        SegmentManager.Init(true, FAKE_BLUE_PRINT_COST);
        yield return SegmentManager.SpawnSegment(_currentSegmentData);

        UpdateBounds();
        InfluenceMapManager.instance.SetupBounds(_activeGameBounds);
        Debug.Log("Segment Loaded");
    }

    /// <summary>
    /// After loading, moves the building container so the segment lines up with the first loaded
    /// grid. Its x becomes the grid center minus half the last segment length; for example, center
    /// 50 and length 100 give x = 0. Without a grid graph the segment stays where it spawned.
    /// </summary>
    private IEnumerator LoadSegmentForImport()
    {
        yield return LoadSegment();
        var graphs = AstarPath.active.data.graphs;
        var firstGrid = graphs != null && graphs.Length > 0 ? graphs[0] as GridGraph : null;
        if (firstGrid == null)
        {
            Debug.LogWarning("No grid graph loaded to position the segment");
            yield break;
        }
        var graphPosition = new Vector3(firstGrid.center.x - (SegmentManager.GetLastSegmentLength() / 2f), 0f, 0f);
        SegmentManager.BuildingContainer.transform.position = graphPosition;
    }

    /// <summary>
    /// Destroys every scene root except a hierarchy containing this GraphBake, so the tool and
    /// whatever shares its root survive. Unity defers the destruction until the end of the frame.
    /// </summary>
    private void ClearSegment()
    {
        Resources.UnloadUnusedAssets();
        GameObject[] allGameObjects = SceneManager.GetActiveScene().GetRootGameObjects();
        for (int i = 0; i < allGameObjects.Length; i++)
        {
            if (allGameObjects[i].GetComponentInChildren<GraphBake>() != null) continue;
            Destroy(allGameObjects[i]);
        }
    }

    /// <summary>
    /// Requests graphs only for prefabs whose BaseUnit is a Humvee, using that Humvee's node size,
    /// erode iterations and layer mask.
    /// </summary>
    private void CreateClientGraphs()
    {
        Debug.Log("Creating Client Graphs");

        // Directory.GetFiles lists only the top level of Resources/Units on disk. Each prefab is
        // then loaded through Resources by its file name, and other files such as .meta files fail
        // the extension check.
        foreach (var unitPath in Directory.GetFiles(UnitsDir))
        {
            if (Path.GetExtension(unitPath) != ".prefab")
                continue;


            var prefab = Resources.Load<GameObject>("Units/" + Path.GetFileNameWithoutExtension(unitPath));

            var unit = prefab.GetComponent<BaseUnit>();
            if (unit != null)
            {

                var humvee = unit as Humvee;
                if (humvee != null)
                {
                    InfluenceMapManager.instance.GetGraph(humvee.NodeSize, humvee.ErodeIterations, humvee.LayerMask);
                }
            }
        }

        Debug.Log("Client Graphs Created");

    }

    /// <summary>
    /// For every unit prefab, requests the Humvee graph when the unit is a Humvee. For prefabs with
    /// InfluenceMapDirectives it also requests four-neighbour graphs per the rules below. The
    /// graphs left in AstarPath afterwards are what gets exported.
    /// </summary>
    private void CreateGraphs()
    {
        Debug.Log("Creating Graphs");

        foreach (var unitPath in Directory.GetFiles(UnitsDir))
        {
            if (Path.GetExtension(unitPath) != ".prefab")
                continue;


            var prefab = Resources.Load<GameObject>("Units/" + Path.GetFileNameWithoutExtension(unitPath));


            var influence = prefab.GetComponent<InfluenceMapDirectives>();
            var unit = prefab.GetComponent<BaseUnit>();
            if (unit != null)
            {

                var humvee = unit as Humvee;
                if (humvee != null)
                {
                    InfluenceMapManager.instance.GetGraph(humvee.NodeSize, humvee.ErodeIterations, humvee.LayerMask);
                }
            }
            // Prefabs without InfluenceMapDirectives contribute only the Humvee graph above.
            if (influence == null)
                continue;


            int collisionMask = influence.gameObject.GetCollisionBitmask();
            // don't know where these come from - should be disable by default, but are enabled after loading asset
            collisionMask = collisionMask & ~0x48000000;
            collisionMask = collisionMask & ~(1 << 14);
            // Artillery units get their graph with a zero collision mask instead of the prefab's
            // mask.
            if (unit != null && unit.Type == UnitType.Artillery)
            {
                InfluenceMapManager.instance.GetGraph(influence.NodeSize, influence.ErodeIterations, 0, NumNeighbours.Four);
            } else{
                InfluenceMapManager.instance.GetGraph(influence.NodeSize, influence.ErodeIterations, collisionMask, NumNeighbours.Four);
            }


            // Monsters get one more graph with extra bits cleared from the mask. When minion
            // directives are set, they also get a graph using those directives' node size and
            // erode iterations.
            var monster = influence.GetComponent<BaseMonster>();
            if (monster != null)
            {
                InfluenceMapManager.instance.GetGraph(influence.NodeSize, influence.ErodeIterations, collisionMask & ~0x265B2700, NumNeighbours.Four);
                if (monster.MinionInflunceDirectives != null)
                {
                    InfluenceMapManager.instance.GetGraph(monster.MinionInflunceDirectives.NodeSize, monster.MinionInflunceDirectives.ErodeIterations, collisionMask, NumNeighbours.Four);
                }
            }



            // Each LineOfFire directive requests a graph with the same fixed mask and parameters.
            foreach (var mask in influence.Directives)
            {
                if (mask.MaskType == MaskType.LineOfFire)
                {
                    // this mask is used in the spawn sensor for, which should not test against spawn only/no collide layers
                    InfluenceMapManager.instance.GetGraph(influence.NodeSize, influence.ErodeIterations, 0x22080000, NumNeighbours.Four);
                }
            }



        }

        Debug.Log("Graphs Created");
    }


    /// <summary>
    /// Empties the influence maps and removes every non-null graph from the active AstarPath, so
    /// the next graph creation starts from none.
    /// </summary>
    private void ClearGraph()
    {
        InfluenceMapManager.instance.Clear();
        foreach (var nav in AstarPath.active.graphs)
        {
            if (nav != null)
                AstarPath.active.data.RemoveGraph(nav);
        }
    }

    /// <summary>
    /// Builds bounds from the left edge of the first block to the right edge of the last. Example:
    /// first block at x 0 width 10 and last at x 40 width 10 give minX -5, maxX 45, center 20 and
    /// width 50. Depth comes from SegmentManager. If either block is missing, the previous bounds
    /// are kept.
    /// </summary>
    private void UpdateBounds()
    {
        Debug.Log("Updating bounds");
        var lastBlock = SegmentManager.GetActiveSegmentLastBlock();
        var firstBlock = SegmentManager.GetActiveSegmentFirstBlock();
        if (lastBlock == null || firstBlock == null)
        {
            Debug.LogError("Failed to get block data from SegmentManager");
            return;
        }
        float minX = firstBlock.Value.Position.x - (firstBlock.Value.Width / 2);
        float maxX = lastBlock.Value.Position.x + (lastBlock.Value.Width / 2);
        float centerX = (minX + maxX) / 2;
        float widthX = maxX - minX;
        Vector2 center2d = new Vector2(centerX, 0);
        Vector2 boundSize = new Vector2(widthX, SegmentManager.GetSegmentDepth());
        _activeGameBounds = new Bounds(center2d.AsVector3(), boundSize.AsVector3());
    }


    /// <summary>
    /// Writes the serialized graphs to Resources/Graphs/&lt;prefix&gt;&lt;name&gt;.bytes, replacing
    /// any existing file. Setting nodes = true stores the scanned node data along with the graph
    /// settings.
    /// </summary>
    private void ExportGraphInternal(string resourceName, string prefix = "")
    {
        string saveLocation = GraphDir + prefix + resourceName + ".bytes";
        Directory.CreateDirectory(GraphDir);
        Debug.Log("Wrinting data to: " + saveLocation);

        if (File.Exists(saveLocation))
        {
            File.Delete(saveLocation);
        }

        File.WriteAllBytes(saveLocation, AstarPath.active.data.SerializeGraphs(new SerializeSettings{ nodes = true}));
        Debug.Log("Done");
    }

    /// <summary>
    /// Loads the SegmentData named in the input field, then clears segments, graphs and scene
    /// roots. On a missing name it logs and returns without clearing.
    /// </summary>
    private void ReadyForImport()
    {
        _currentSegmentData = Resources.Load<SegmentData>(SegmentResourceDir + GraphResourceForImport);
        if (_currentSegmentData == null)
        {
            Debug.LogError("Couldn't find SegmentData for " + SegmentResourceDir + GraphResourceForImport);
            return;
        }
        SegmentManager.DestroyAllSegments(); // Destroy all when segment is loaded
        ClearGraph();
        ClearSegment();
    }

    /// <summary>
    /// Import graphs from file to AStarManager
    /// </summary>
    public void Import()
    {
        Debug.Log("Loading data from: " + GraphResourceForImport);
        ReadyForImport();
        ImportGraphs(GraphResourceForImport);
        StartCoroutine(LoadSegmentForImport());
        Debug.Log("Done");
    }

    /// <summary>
    /// Same as Import, but it reads the CLIENT_ graph file; the segment itself is still looked up
    /// by the plain name.
    /// </summary>
    public void ImportClient()
    {
        Debug.Log("Loading data from: CLIENT_" + GraphResourceForImport);
        ReadyForImport();
        ImportGraphs(CLIENT_PREFIX + GraphResourceForImport);
        StartCoroutine(LoadSegmentForImport());
        Debug.Log("Done");
    }



    /// <summary>
    /// Import graphs from a resource file and log their node size and mask
    /// </summary>
    public static void ImportGraphs(string graphName)
    {
        // Resources.Load finds the .bytes file as a TextAsset by its path without extension. The
        // graphs are then loaded into AstarPath.active, and each one is logged as a GridGraph.
        TextAsset file = Resources.Load<TextAsset>(GraphResourceDir + graphName);
        if (file == null)
        {
            Debug.LogWarningFormat("Couldn't find graph with name " + graphName);
            return;
        }
        AstarPath.active.data.DeserializeGraphs(file.bytes);

        foreach (var graph in AstarPath.active.data.graphs)
        {
            var grid = graph as GridGraph;
            Debug.LogFormat("Loaded graph of nodesize {0} and mask {1}", grid.nodeSize, grid.collision.mask.value);
        }
        Resources.UnloadUnusedAssets();
    }
}
