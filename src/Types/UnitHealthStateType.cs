namespace Types
{
    public enum UnitHealthStateType
    {
        Healthy,
        Injured,
        Critical
    }
}
