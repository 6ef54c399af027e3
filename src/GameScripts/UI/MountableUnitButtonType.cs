// Global namespace, like MountableUnitButton: what the mountable unit button does when clicked.
public enum MountableUnitButtonType
{
	Enter,
	Leave,
	Eject
}
