/*
 * Ability icon kinds in alphabetical order, valued 0 to 24 by position, so adding a name
 * alphabetically shifts the values of all names after it.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Types
{
  [Skip]
  public enum AbilityImageType
  {
    AcidSpit,
		AirMine,
    BarrelFire,
    Boost,
    Burrow,
    CarpetBomb,
    Dash,
    Electricity,
    Explosion,
    GravityGun,
    Grenade,
    Ice,
    JetPack,
    Missile,
    OrbitalLaser,
    PlasmaBlast,
    PowerUp,
    PushBackPulse,
    Shield,
    ShieldGun,
    SmokeBomb,
    SonicWave,
    Spiral,
    Swipe,
    Turret
  }
}
