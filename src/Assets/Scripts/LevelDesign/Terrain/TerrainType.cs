// Global namespace, like its user TerrainModel; the level-design terrain code (CobraTerrainData, CobraTerrainLogic,
// GlobalTerrainParametersManager) and BaseUnitModel name it without a using.
// The kind of ground a terrain tile is. Rift and Slow are legacy kinds without global terrain parameters.
public enum TerrainType
{
    Sidewalk,
    Park,
    Rift,
    Slow
}
