namespace Assets.Abilities
{
	// The upgradable attribute a SimpleAbilityAttribute changes and an ability formula is keyed by
	// (AbilityFormulasConfiguration, FormulaData, the armory's attribute rows and icons).
	public enum SimpleAttributeType
	{
		Damage,
		Speed,
		FireRate,
		Power,
		Cooldown,
		Range,
		Duration,
		Amount
	}
}
