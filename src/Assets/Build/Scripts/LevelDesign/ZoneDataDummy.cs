/*
 * Builds a ring of zone cells along the edges of this object's scaled footprint. CreateCells seeds
 * Unity's random generator and picks the element list. DrawZoneCells then lays out up to four
 * strips, one holder each: GenerateStrip keeps asking CreateZoneCell for a randomly sized cell
 * until the strip is full, and PositionStrip then rotates the holder and places it on its side.
 * Shared buffer fields carry the first and last cell sizes from strip to strip so the corners do
 * not overlap; corner fixing and random cell removal run afterwards. DeleteCells must run before
 * CreateCells can rebuild, and SpawnCells only acts on cells that were already built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using Types;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.LevelDesign
{
    /// <summary>
    /// None of the private fields here has SerializeField, so Unity does not serialize the
    /// generation state; it exists only on the live instance.
    /// </summary>
    [Serializable]
    public class ZoneDataDummy : MonoBehaviour
    {
        #region Fields
        /// <summary>
        /// Per-strip inputs built by GetStripParameters: the strip's run length and the two outline
        /// limits, which are swapped for the depth-side strips.
        /// </summary>
        public struct StripParameters
        {
            public float StripLength;
            public float OutlineDepthLength;
            public float OutlineWidthLength;
        }
        
        /// <summary>
        /// Smallest element edge. It is also the floor for _width and _depth and the gizmo grid
        /// spacing, and GetValidZoneElements needs a caller list to hold an element of exactly this
        /// size on both axes.
        /// </summary>
        private const float MINIMUN_REQUIRED_ZONE_ELEMENT_SIZE = 2;
        private bool _isEditor;
        private int _seed;
        private bool _fillZone;
        private CellType _type;

        private DestructionValueType _destructionValueType;
                
        /// <summary>
        /// Stored margins; the DepthOutlineBuffer and WidthOutlineBuffer properties report them
        /// doubled.
        /// </summary>
        private int _depthOutlineBuffer;
        private int _widthOutlineBuffer;

        /// <summary>
        /// Counts the strips PositionStrip has placed, and PositionStrip picks each holder's
        /// rotation and offset from it; DeleteCells sets it back to 0.
        /// </summary>
        private int _stripIndex;

        private float _width;    // WIDTH
        private float _depth;    // TOP AND BOTTOM  

        /// <summary>
        /// _lastCellBufferZ and _lastCellBufferX hold the z and x sizes of the previous strip's
        /// final cell. The z value becomes the next strip's starting x, so the new strip skips that
        /// corner cell, and the x value limits which elements GetCellSize allows near a strip's
        /// start. _firstCellBufferZ is the z size of the cell placed at the origin.
        /// </summary>
        private float _lastCellBufferZ;
        private float _lastCellBufferX;
        private float _firstCellBufferZ;

        /// <summary>
        /// One holder per strip, in strip order; TryGenerateEmptySpaces picks strips by index into
        /// this list.
        /// </summary>
        private List<GameObject> _holders;
        /// <summary>
        /// Every created cell in creation order. CreateCells only runs while this list is null or
        /// empty.
        /// </summary>
        private List<ZoneCell> _zoneCellsList;
        private Vector3 _currentStartPosition;
        private List<ZoneElement> _zoneElements;
        private GameObject _zoneLogicGameobject;

        #endregion

        #region Properties
                
        public List<ZoneElement> ZoneElements
        {
            get { return _zoneElements; }
        }

        public DestructionValueType DestructionValueType
        {
            get { return _destructionValueType; }
        }

        public CellType Type
        {
            get { return _type; }
        }

        public int ZoneCellsCount
        {
            get { return _zoneCellsList.Count; }
        }

        /// <summary>
        /// Returns twice the stored value, e.g. ModifyZone(3, 1) gives DepthOutlineBuffer 6 and
        /// WidthOutlineBuffer 2.
        /// </summary>
        public int DepthOutlineBuffer
        {
            get { return _depthOutlineBuffer * 2; }
        }

        public int WidthOutlineBuffer
        {
            get { return _widthOutlineBuffer * 2; }
        }

        public int Seed
        {
            get { return _seed; }
        }

        /// <summary>
        /// Only overwrites the stored margins; existing cells are not rebuilt, and CreateCells
        /// replaces these values with its own arguments, so the change shows in the gizmo and the
        /// property reads.
        /// </summary>
        public void ModifyZone(int depthOutline, int widthOutline)
        {
            _depthOutlineBuffer = depthOutline;
            _widthOutlineBuffer = widthOutline;
        }

        #endregion

        #region PublicMethods

        public void DeleteCells()
        {
            // With no cells this returns early, so the strip index and buffers are reset only
            // after a build that produced cells.
            if (_zoneCellsList.IsNullOrEmpty()) 
            { 
                return;
            }

            // Destroys each ZoneCell component first; destroying the holders afterwards removes
            // the cell GameObjects parented under them.
            foreach (var zoneCell in _zoneCellsList)
            {
                DestroyImmediate(zoneCell);
            }

            foreach (var holder in _holders)
            {
                DestroyImmediate(holder);
            }

            _holders.Clear();
            _zoneCellsList.Clear();

            // PositionStrip only places holders for indices 0 to 3, so a stale count would leave
            // the next build's holders unparented.
            _stripIndex = 0;
            _lastCellBufferZ = 0;
            _lastCellBufferX = 0;
            _firstCellBufferZ = 0;
        }

        /// <summary>
        /// Forwards health, meta type and the stored destruction type to every cell; CreateCells
        /// must have filled the list first.
        /// </summary>
        public void SpawnCells(float health, UnitMetaType unitMetaType)
        {
            foreach (var zoneCell in _zoneCellsList)
            {
                zoneCell.Spawn(health, unitMetaType, _destructionValueType);
            }
        }

        public void CreateCells(
            CellType type,
            DestructionValueType destructionValueType,
            int depthOutline,
            int widthOutline,
            int numberOfStrips,
            int seed = 0,
            bool fillZone = false,
            bool isEditor = false,
            int numberOfEmptyCells = 0,
            List<ZoneElement> zoneElements = null)
        {
            // A zone that already has cells is left as is; call DeleteCells first to regenerate.
            if (!_zoneCellsList.IsNullOrEmpty()) 
            {
                return;
            }

            _isEditor = isEditor;
            _fillZone = fillZone;
            _type = type;
            _destructionValueType = destructionValueType;

            _depthOutlineBuffer = depthOutline;
            _widthOutlineBuffer = widthOutline;

            _zoneCellsList = new List<ZoneCell>();

            // A seed of 0 is replaced by the clock ticks cast to int. The random choices in this
            // class draw from UnityEngine.Random, which is seeded here, so the final seed is kept
            // in _seed so that a layout can be requested again with the same value.
            if (seed == 0)
            {
                seed = (int)DateTime.Now.Ticks;
            }

            Random.InitState(seed);
            _seed = seed;

            var zoneElementsDataObject = ZoneElementsDataObject.GetZoneElementsDataObjectWithType(type, Themes.ThemeManager.ActiveTheme);

            _zoneLogicGameobject = zoneElementsDataObject.LogicGameobject;
            _zoneElements = GetValidZoneElements(zoneElementsDataObject, zoneElements);
                        
            // The zone is moved to the origin with no rotation while building, because cells and
            // holders are positioned in world coordinates that must match the zone's local frame;
            // once the pose is restored, the parented holders follow the zone.
            var prevRotation = transform.rotation;
            var prevPosition = transform.position;
            transform.rotation = Quaternion.identity;
            transform.position = Vector3.zero;
            
            // The footprint comes from the world scale, floored at 2 so every strip fits at least
            // one minimum element; e.g. a scale x of 1.5 still gives a width of 2.
            _width = Mathf.Max(MINIMUN_REQUIRED_ZONE_ELEMENT_SIZE, transform.lossyScale.x); // WIDTH
            _depth = Mathf.Max(MINIMUN_REQUIRED_ZONE_ELEMENT_SIZE, transform.lossyScale.z); // TOP AND BOTTOM
            
            // 0 strips falls back to the full ring of 4; more than 4 makes GetStripParameters
            // throw.
            numberOfStrips = numberOfStrips != 0 ? numberOfStrips : 4;
            DrawZoneCells(numberOfStrips, numberOfEmptyCells);

            transform.rotation = prevRotation;
            transform.position = prevPosition;
        }

        /// <summary>
        /// The caller's list is used only outside fill mode and only if one of its elements is
        /// exactly 2 by 2 with a prefab; in every other case, including a null list, the theme's
        /// ZoneElements are returned.
        /// </summary>
        private List<ZoneElement> GetValidZoneElements(ZoneElementsDataObject zoneElementsDataObject, List<ZoneElement> zoneElements)
        {
            var isValid = false;

            if (zoneElements != null && !_fillZone)
            {
                isValid = zoneElements.Any(zoneElement =>
                    zoneElement.Size.x.Equals(MINIMUN_REQUIRED_ZONE_ELEMENT_SIZE) &&
                    zoneElement.Size.y.Equals(MINIMUN_REQUIRED_ZONE_ELEMENT_SIZE) &&
                     zoneElement.Prefab != null);

                if (!isValid && _isEditor)
                {
                    Debug.LogWarningFormat("The provided zone elements list for type: {0} is not valid since it has no elements with the minimum required size", _type);
                }
            }

            var validZoneElements = !isValid ? zoneElementsDataObject.ZoneElements : zoneElements;

            return validZoneElements;
        }

        #endregion

        #region PrivateMethods

        private void DrawZoneCells(int numberOfStrips, int numberOfEmptyCells)
        {
            _holders = new List<GameObject>();

            // Strip 0 starts without a corner offset; each later strip starts from the buffer left
            // by the previous one.
            _lastCellBufferZ = 0;
            for (var i = 0; i < numberOfStrips; ++i)
            {
                var stripParameters = GetStripParameters(i);

                var holder = new GameObject("ZoneHolder" + i);
                _holders.Add(holder);

                GenerateStrip(holder, stripParameters.StripLength, stripParameters.OutlineDepthLength, stripParameters.OutlineWidthLength);
            }

            // Corner fixing only applies when the ring closes, where strip 3 meets the first cell
            // of strip 0.
            if (numberOfStrips == 4)
            {
                TryFixLastCell();
            }

            TryGenerateEmptySpaces(numberOfEmptyCells, numberOfStrips);
        }

        /// <summary>
        /// Strips 0 and 2 run along the width, and strips 1 and 3 along the depth with the outline
        /// limits swapped. Strip 3 is shortened by the first cell's z so it stops before that cell,
        /// e.g. a depth of 10 and a first cell z of 2 give a length of 8.
        /// </summary>
        private StripParameters GetStripParameters(int stripIndex)
        {
            var structure = new StripParameters();

            switch (stripIndex)
            {
                case 0:
                case 2:
                    structure.StripLength = _width;
                    structure.OutlineDepthLength = DepthOutlineBuffer;
                    structure.OutlineWidthLength = WidthOutlineBuffer;
                    break;

                case 1:
                    structure.StripLength = _depth;
                    structure.OutlineDepthLength = WidthOutlineBuffer;
                    structure.OutlineWidthLength = DepthOutlineBuffer;
                    break;

                case 3:
                    structure.StripLength = _depth - _firstCellBufferZ;
                    structure.OutlineDepthLength = WidthOutlineBuffer;
                    structure.OutlineWidthLength = DepthOutlineBuffer;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("Provided OutOfRange stripIndex", gameObject, null);
            }

            return structure;
        }

        #region LevelZone

        /// <summary>
        /// Outside fill mode, if the ring's final cell is deeper than the first cell, it is rebuilt
        /// with the element of size (its own x, first cell z) so the closing corner lines up; when
        /// no element has that exact size, a warning is logged and the cell stays.
        /// </summary>
        private void TryFixLastCell()
        {
            if (_fillZone)
            {
                return;
            }

            if (_lastCellBufferZ > _firstCellBufferZ)
            {
                var zoneElement = _zoneElements.Find(x => x.Size == new Vector2(_lastCellBufferX, _firstCellBufferZ));

                if (zoneElement == null)
                {
                    Debug.LogWarning("Unable to find a suitable cell scale to fix the last cell");
                    return;
                }

                var zoneCell = _zoneCellsList.GetLast();

                // The ZoneCell component stays in _zoneCellsList; only its ZoneCellGO is replaced.
                DestroyImmediate(zoneCell.ZoneCellGO);
                zoneCell.Create(_zoneElements, zoneElement.Size.AsVector3(), zoneCell.transform, _type, _isEditor, _zoneLogicGameobject);
            }
        }

        private void TryGenerateEmptySpaces(int numberOfEmptyCells, int numberOfStrips)
        {
            if (numberOfEmptyCells == 0)
            {
                return;
            }

            var holdersIndexes = new List<int>();
            // The count is clamped to the strip count when there are 3 or 4 strips and forced to 1
            // when there are fewer; e.g. 4 strips with 7 empty cells gives 4, and 2 strips with 3
            // gives 1.
            var value = numberOfStrips > 2 ? Mathf.Clamp(numberOfEmptyCells, 1, numberOfStrips) : 1;

            if (value == 1)
            {
                // One removal from a randomly chosen strip.
                var holderIndex = Random.Range(0, _holders.Count);
                holdersIndexes.Add(holderIndex);

            }
            else if (value == 2)
            {
                // Two removals on opposite strips: 0 and 2, or 1 and 3 when four strips exist;
                // with three strips they are always 0 and 2.
                var index1 = numberOfStrips == 4 ? Random.Range(0, 2) : 0;
                var index2 =  index1 + 2;
                holdersIndexes.Add(index1);
                holdersIndexes.Add(index2);
            }
            else if (value > 2)
            {
                // One removal from each of the first value strips, e.g. value 3 removes one cell
                // from each of holders 0, 1 and 2.
                for (var i = 0; i < value; ++i)
                {
                    holdersIndexes.Add(i);
                }
            }

            RemoveRandomCells(holdersIndexes);
        }

        private void RemoveRandomCells(List<int> holdersIndexes)
        {
            foreach (var holdersIndex in holdersIndexes)
            {
                RemoveRandomCell(holdersIndex);
            }
        }

        /// <summary>
        /// Picks one ZoneCell under the holder at random and destroys its GameObject; the list
        /// entry is removed too, so SpawnCells and ZoneCellsCount no longer see it.
        /// </summary>
        private void RemoveRandomCell(int holderIndex)
        {
            var holder = _holders[holderIndex];

            if (holder == null)
            {
                return;
            }

            var zoneCells = holder.GetComponentsInChildren<ZoneCell>();

            if (zoneCells.IsNullOrEmpty())
            {
                return;
            }

            var zoneCell = zoneCells[Random.Range(0, zoneCells.Length)];
            DestroyImmediate(zoneCell.gameObject);

            _zoneCellsList.Remove(zoneCell);
        }

        private void GenerateStrip(GameObject holder, float stripLength, float outlineDepth, float outlineWidth)
        {
            // Each strip starts at an x equal to the previous strip's last-cell z.
            _currentStartPosition = new Vector3(_lastCellBufferZ, 0, 0);

            while (true)
            {
                // Each false result means a cell was added and the start moved on; a true result
                // means the strip is complete and the holder can be placed.
                var isValid = CreateZoneCell(_currentStartPosition, holder, stripLength, outlineDepth, outlineWidth);

                if (isValid)
                {
                    PositionStrip(holder);
                    break;
                }
            }
        }

        private bool CreateZoneCell(Vector3 startPosition, GameObject holder, float stripLength, float outlineDepth, float outlineWidth)
        {
            var cellSize = GetCellSize(startPosition, stripLength, outlineDepth, outlineWidth);

            // No element fits the remaining space, so the strip ends without a new cell and the
            // corner buffers keep their earlier values.
            if (cellSize.x <= 0)
            {
                return true;
            }

            // The cell at the origin, which is the first cell of a strip with no corner offset,
            // sets _firstCellBufferZ.
            if (startPosition == Vector3.zero)
            {
                _firstCellBufferZ = cellSize.z;
            }

            var zoneCellHolderGo = new GameObject("ZoneCellHolder");
            // The position is set in world space before parenting; the holder is still unparented
            // at the origin, so this is also the cell's local position along the strip.
            zoneCellHolderGo.transform.position = startPosition;
            zoneCellHolderGo.transform.SetParent(holder.transform);

            var zoneCellGo = zoneCellHolderGo.AddComponent<ZoneCell>();
            zoneCellGo.Create(_zoneElements, cellSize, zoneCellHolderGo.transform, _type, _isEditor, _zoneLogicGameobject);

            // In editor mode the cell holder is hidden and locked in the Hierarchy and Inspector.
            if (_isEditor)
            {
                var hideFlags = zoneCellHolderGo.AddComponent<HideFlagUtil>();
                hideFlags.SetHideFlags(HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable, true, true);
            }

            _zoneCellsList.Add(zoneCellGo);

            // Trace with strip length 10 and sizes 2 and 4: the cells at x 0 and x 4 take 4 each,
            // leaving 2; at x 8 only the 2 fits, and 10 - 8 - 2 = 0 ends the strip, storing that
            // cell's z and x for the next corner.
            if (stripLength - startPosition.x - cellSize.x <= 0)
            {
                _lastCellBufferZ = cellSize.z;
                _lastCellBufferX = cellSize.x;
                
                return true;
            }

            _currentStartPosition += new Vector3(cellSize.x, 0, 0);
            return false;
        }

        private Vector3 GetCellSize(Vector3 startPosition, float stripLength, float depthOutline, float widthOutline)
        {
            var zoneSizes = new List<Vector2>();

            foreach (var zoneElement in _zoneElements)
            {
                // Within widthOutline of the strip's corner offset, elements whose y exceeds the
                // previous strip's last-cell x are skipped; this has no effect while
                // _lastCellBufferX is 0, as on a fresh first strip.
                if (_lastCellBufferX != 0 && !_fillZone && startPosition.x - _lastCellBufferZ <= widthOutline && zoneElement.Size.y > _lastCellBufferX)
                {
                    continue;
                }
                
                // Fill mode accepts only elements whose y equals the outline depth minus the start
                // z, which is the full outline depth here because GenerateStrip always starts at z
                // 0.
                if (_fillZone && zoneElement.Size.y != (depthOutline - startPosition.z))
                {
                    continue;
                }

                if (zoneElement.Size.x <= stripLength - startPosition.x && zoneElement.Size.y <= depthOutline - startPosition.z)
                {
                    zoneSizes.Add(zoneElement.Size);
                }
            }

            // A zero size tells CreateZoneCell that the strip is finished.
            if (zoneSizes.IsNullOrEmpty())
            {
                return Vector3.zero;
            }
           
            var randomSize = zoneSizes[Random.Range(0, zoneSizes.Count)];
            return randomSize.AsVector3();
        }

        /// <summary>
        /// Each strip is turned a further -90 degrees about y and set at a corner of the local unit
        /// square. SetParent keeps world values, so cells keep their world size while a local
        /// offset of 1 lands on the scaled far edge; e.g. strip 1 at local (1,0,0) sits on the far
        /// x edge. Indices above 3 are only counted.
        /// </summary>
        private void PositionStrip(GameObject holder)
        {
            if (_stripIndex == 0)
            {
                holder.transform.SetParent(transform);
            }

            if (_stripIndex == 1)
            {
                holder.transform.localRotation = Quaternion.Euler(new Vector3(0, -90, 0));
                holder.transform.SetParent(transform);
                holder.transform.localPosition = new Vector3(1, 0, 0);
            }

            if (_stripIndex == 2)
            {
                holder.transform.localRotation = Quaternion.Euler(new Vector3(0, -180, 0));
                holder.transform.SetParent(transform);
                holder.transform.localPosition = new Vector3(1, 0, 1);
            }

            if (_stripIndex == 3)
            {
                holder.transform.localRotation = Quaternion.Euler(new Vector3(0, -270, 0));
                holder.transform.SetParent(transform);
                holder.transform.localPosition = new Vector3(0, 0, 1);
            }

            _stripIndex++;
        }
        #endregion

        #region Gizmos

        /// <summary>
        /// Draws only after CreateCells ran with isEditor set. It draws a white 2-unit grid, a
        /// yellow outer border and a red border inset by the doubled margins, e.g. a scale x of 10
        /// and a WidthOutlineBuffer of 2 give an inner width of 6, starting 2 units in.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (!_isEditor)
            {
                return;
            }

            var scaledWidth = transform.lossyScale.x; //WIDTH
            var scaledDepth = transform.lossyScale.z; //TOP AND BOTTOM

            const float gridBoxSize = MINIMUN_REQUIRED_ZONE_ELEMENT_SIZE;

            DrawHorizontalLines(scaledWidth, scaledDepth, gridBoxSize);
            DrawVerticalLines(scaledWidth, scaledDepth, gridBoxSize);

            DrawBorders(transform.position, scaledWidth, scaledDepth, Color.yellow);

            DrawBorders(transform.position + new Vector3(WidthOutlineBuffer, 0, DepthOutlineBuffer), scaledWidth - WidthOutlineBuffer * 2, scaledDepth - DepthOutlineBuffer * 2, Color.red);
        }

        private void DrawHorizontalLines(float scaledWidth, float scaledDepth, float gridBoxSize)
        {
            // Lines every 2 units up to and including the depth, e.g. a depth of 5 gives z 0, 2
            // and 4; each end point is rotated about the zone's position by its rotation.
            for (float z = 0; z <= scaledDepth; z += gridBoxSize)
            {
                Gizmos.color = Color.white;
                var pos1 = RotatePointAroundPivot(transform.position + new Vector3(0, 0, z), transform.position, transform.rotation);
                var pos2 = RotatePointAroundPivot(transform.position + new Vector3(scaledWidth, 0, z), transform.position, transform.rotation);

                Gizmos.DrawLine(pos1, pos2);
            }
        }

        private void DrawVerticalLines(float scaledWidth, float scaledDepth, float gridBoxSize)
        {
            for (float x = 0; x <= scaledWidth; x += gridBoxSize)
            {
                Gizmos.color = Color.white;
                var pos1 = RotatePointAroundPivot(transform.position + new Vector3(x, 0, 0), transform.position, transform.rotation);
                var pos2 = RotatePointAroundPivot(transform.position + new Vector3(x, 0, scaledDepth), transform.position, transform.rotation);

                Gizmos.DrawLine(pos1, pos2);
            }
        }

        /// <summary>
        /// Draws the rectangle's four edges from position with Debug.DrawLine, each corner rotated
        /// about the zone's own position.
        /// </summary>
        private void DrawBorders(Vector3 position, float scaledWidth, float scaledDepth, Color color) 
        {
            //Top
            var pos11 = RotatePointAroundPivot(position + new Vector3(0, 0, scaledDepth), transform.position, transform.rotation);
            var pos12 = RotatePointAroundPivot(position + new Vector3(scaledWidth, 0, scaledDepth), transform.position, transform.rotation);
            Debug.DrawLine(pos11, pos12, color);

            //Bottom
            var pos21 = RotatePointAroundPivot(position, transform.position, transform.rotation);
            var pos22 = RotatePointAroundPivot(position + new Vector3(scaledWidth, 0, 0), transform.position, transform.rotation);
            Debug.DrawLine(pos21, pos22, color);

            //L
            var pos31 = RotatePointAroundPivot(position, transform.position, transform.rotation);
            var pos32 = RotatePointAroundPivot(position + new Vector3(0, 0, scaledDepth), transform.position, transform.rotation);
            Debug.DrawLine(pos31, pos32, color);

            //R
            var pos41 = RotatePointAroundPivot(position + new Vector3(scaledWidth, 0, 0), transform.position, transform.rotation);
            var pos42 = RotatePointAroundPivot(position + new Vector3(scaledWidth, 0, scaledDepth), transform.position, transform.rotation);
            Debug.DrawLine(pos41, pos42, color);
        }

        /// <summary>
        /// Takes the point's offset from the pivot, rotates it, and adds the pivot back.
        /// </summary>
        private Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Quaternion rotation)
        {
            var direction = point - pivot;
            direction = rotation * direction;
            
            point = direction + pivot;

            return point;
        }

        #endregion Gizmos

        #endregion PrivateMethods
    }
} 
