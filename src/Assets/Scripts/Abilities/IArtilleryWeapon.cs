namespace Assets.Scripts.Abilities
{
	// A weapon aimed through an artillery crosshair (ArtilleryProjectileWeapon, OrbitalLaserWeapon); a unit holding one
	// switches to artillery mode and takes the weapon's crosshair.
	public interface IArtilleryWeapon
	{
		ArtilleryCrosshair ArtilleryCrosshair { get; }
	}
}
