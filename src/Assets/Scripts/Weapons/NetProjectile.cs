/// <summary>
/// A TimedProjectile subtype that adds no members of its own.
/// </summary>
public class NetProjectile : TimedProjectile
{ }
