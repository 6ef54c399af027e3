/// <summary>
/// Integer bit-mask constants. Each single-category constant is one power of two, with Ground using
/// the sign bit, and None is zero. Composite masks are written either as sums of named members or
/// as literal totals. A sum only equals a bitwise OR when no bit appears twice, so adding constants
/// that share a bit would give a wrong mask, and the literal totals do not change when a single-bit
/// constant is edited.
/// </summary>
public class Masks
{
	public const int Monster = 256;
	public const int Army = 512;

    public const int AirUnits = 8192;
	public const int Walls = 4096;
	public const int ArmyTraps = 1048576;
	public const int GroundTriggers = 16384;
    public const int ArmyCollision = 2048;
	public const int MonsterCollision = 1024;
	public const int RollingMonster = 131072;
    public const int Buildings = 524288;
	public const int Blockers = 2097152;
    public const int Portal = 4194304;
	public const int Minion = 16777216;
	public const int DefensePoint = 33554432;
	public const int Vehicles = 65536;
    public const int Shield = 67108864;
    public const int CityProp = 134217728;
	public const int Ground = -2147483648;
	public const int Barricade = 536870912;
    public const int ObjectivePoint = 1073741824;
    public const int None = 0;
	public const int AllBuildings = Buildings + DefensePoint + Barricade;
    public const int GroundArmyUnits = 66048;
	public const int AllArmy = GroundArmyUnits + AirUnits;
	public const int ArmyInteractibles = 2304;
    public const int BulletCollisions = 587858176;
    public const int BulletCollisionsWithoutMonsters = 570949632;
	public const int MonsterAttacks = 643375616;
    public const int SpawnCollisionCheck = 590052096;
	public const int ArmySpawnCollisionCheck = 589977856;
    public const int Damageables = 643506944;
	public const int TriggerColliders = GroundTriggers;
	public const int TrapDamageables = 17826048;
    public const int Players = 74496;
    public const int MovementBlockers = 573050880;
    public const int DamageableMovementBlockers = 570953728;
    public const int MonsterPermanentBlockers = 2101248;
    public const int ArmyEnemies = 16777472;
    public const int MonsterAttacksWithoutSpecialBuildings = 72950272;
    public const int MonsterPassable = 643507968;
    public const int NonBlockingObjects = 1207960320;
    public const int CapturePointObjects = 768;
}
