namespace Assets.Scripts.AI.Behaviors
{
    /// <summary>
    /// How an ability is aimed (AbilityUtil.GetAimingControls), so a bot fires it the way a player would.
    /// </summary>
    public enum AimingControls
    {
        NoAiming,
        Movement,
        DualStick,
        Tap,
        AutoAim
    }
}
