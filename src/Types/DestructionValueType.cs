namespace Types
{
    // How much destroying a building is worth to the monster's objective (DestroyCityGameObjective, Building).
    public enum DestructionValueType
    {
        None,
        Normal,
        Large,
        Hero
    }
}
