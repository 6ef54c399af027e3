using Assets.Scripts.Units;

namespace Assets.Scripts.Managers
{
	/// <summary>
	/// Each default is also the first entry of its array; keep them in step if either changes.
	/// </summary>
	public static class UnitSelectionManager
	{
		// The unit types players can select as army
		public static readonly UnitType[] SelectableArmyUnitTypes =
		{
			UnitType.Soldier,
			UnitType.Helicopter,
			UnitType.JetFighter,
			UnitType.Mech,
			UnitType.Engineer,
			UnitType.Medic,
			UnitType.Artillery,
			UnitType.RpgSoldier,
		};

		// The unit types players can select as monsters
		public static readonly UnitType[] SelectableMonsterUnitTypes =
		{
			UnitType.Bruiser,
			UnitType.Crawler,
			UnitType.Mechazoid,
		};

		public static readonly UnitType DefaultArmyUnitType = UnitType.Soldier;
		public static readonly UnitType DefaultMonsterUnitType = UnitType.Bruiser;
	}
}
