// Global namespace, like its users Cell, CellModel and CellColors, which name it without a using.
// The kind of a level-design cell (CellData.GetSpawnAuthority, SegmentManager, UnitPreviewManager).
public enum CellType
{
    Building,
    Rift,
    Barricade,
    CityProp,
    BoundsProp,
    MonsterSpawnPoint,
    MonsterSpawnArea,
    ArmySpawnPoint,
    ArmySpawnArea,
    ObjectivePoint,
    ObjectiveBarrier,
    TestingFacility,
    TrainingTargetSpawnArea,
    TrainingTargetArmy,
    TrainingTargetMonster,
    Defense,
    GatlingTurret,
    MissileTurret,
    MachineGunTurret,
    Portal,
    MediumPortal,
    SmallPortal,
    CapturePoint10,
    CapturePoint14,
    CapturePoint16,
    CapturePoint20,
    Bruiser,
    PracticeDummy
}
