/*
 * Sizes, scales and tags for the level editor. Most sizes are multiples of EDITOR_SCALE_FACTOR, so
 * changing that one value rescales all of them together.
 */
namespace Assets.Scripts.LevelDesign
{
  public static class LevelDesignConsts
  {
    #region Consts

    public const int EDITOR_SCALE_FACTOR = 10;
    public const int BLOCK_DEFAULT_GRID_SIZE = EDITOR_SCALE_FACTOR * 2;
    public const float BLOCK_SCALE_FACTOR = 0.1f;
    /// <summary>
    /// With the factor at 10, blocks default to 300 wide and 600 deep on a grid of 20.
    /// </summary>
    public const int BLOCK_DEFAULT_WIDTH = EDITOR_SCALE_FACTOR * 30 * 1;
    public const int BLOCK_DEFAULT_DEPTH = EDITOR_SCALE_FACTOR * 30 * 2;
    public const float CELL_DEFAULT_Y_SCALE = EDITOR_SCALE_FACTOR * 1f;

    public const float ZONE_CELL_OUTLINE_SCALE_FACOTR = 4f * EDITOR_SCALE_FACTOR;
    /// <summary>
    /// Zones default to 120 by 200, and the outline factor comes to 40.
    /// </summary>
    public const int ZONE_DEFAULT_WIDTH = EDITOR_SCALE_FACTOR * 12;
    public const int ZONE_DEFAULT_DEPTH = EDITOR_SCALE_FACTOR * 20;

    /// <summary>
    /// These border factors and the position buffer are plain numbers and don't change with
    /// EDITOR_SCALE_FACTOR.
    /// </summary>
    public const float BORDER_DEPTH_LENGTH_SCALE_FACTOR = 4f;
    public const float BORDER_WIDTH_LENGTH_SCALE_FACTOR = 2f;
    public const float BORDER_SCALE_FACTOR = 1.5f;
    public const float BORDER_POSITION_BUFFER = 0.1f;
    public const float BORDER_BOX_HEIGHT = EDITOR_SCALE_FACTOR * 1f;

    public const string BORDER_DUMMY_TAG = "LevelEditor_Border";

    /// <summary>
    /// Comes to 10, the same as the cell Y scale and the border box height.
    /// </summary>
    public const float CELL_COLLIDER_HEIGHT_CHECK_VALUE = EDITOR_SCALE_FACTOR * 1;
    public const float CELL_COLLIDER_OFFSET = 0.05f;
    public const float SCREEN_HEIGHT_OFFSET_FOR_MOUSE_POSITION = 36;

    public const string CELL_DUMMY_TERRAIN_TAG = "LevelEditor_Terrain";
    public const string CELL_DUMMY_BUILDINGS_TAG = "LevelEditor_Buildings";
    #endregion Consts
  }
}
