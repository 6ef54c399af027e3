// Global namespace, like the mountable units' users (MountableUnitButton, FreeMountableUnitDetector, the gunners, CanMount).
// The kind of vehicle or turret a gunner can mount (BaseNetworkedMountableUnit.Type).
public enum MountableUnitType
{
    Humvee,
    GatlingTurret
}
