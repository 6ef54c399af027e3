namespace Assets.Scripts.Abilities
{
	// An ability whose ray visual is drawn by a bezier controller that a UnitConnectorEffect bends to its target (ShieldGunAbility).
	public interface IRayBezierController
	{
		BezierController RayBezierController { get; }
	}
}
