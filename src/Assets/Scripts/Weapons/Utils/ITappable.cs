namespace Assets.Scripts.Weapons.Utils
{
    // A weapon fired by a tap on the target after its button armed it (ActivatedTapArtilleryProjectileWeapon).
    public interface ITappable
    {
        bool IsListeningToTap { get; set; }
    }
}
