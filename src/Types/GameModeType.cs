namespace Types
{
    public enum GameModeType
    {
        Arcade
    }
}
