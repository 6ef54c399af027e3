namespace Assets.Scripts.AI.Prediction
{
    /// <summary>
    /// What is known of one unit's movement: the path it is assumed to take and its recent speed.
    /// </summary>
    public class PredictionPack
    {
        public PredictionPack(BaseUnit unit)
        {
            Unit = unit;
            Seeker = new PredictionSeeker(unit);
            Speedometer = new UnitSpeedometer();
        }

        public BaseUnit Unit { get; private set; }

        public PredictionSeeker Seeker { get; private set; }

        public UnitSpeedometer Speedometer { get; private set; }
    }
}
