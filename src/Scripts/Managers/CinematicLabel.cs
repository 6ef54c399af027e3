namespace Assets.Scripts.Managers
{
    /// <summary>
    /// Labels a cinematic camera shot; CameraManager takes the camera settings of the shot with the same label.
    /// </summary>
    public enum CinematicLabel
    {
        None,
        DefensePointDestructionStart
    }
}
