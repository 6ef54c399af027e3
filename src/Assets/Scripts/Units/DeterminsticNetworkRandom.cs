namespace Assets.Scripts.Units
{
    /// <summary>
    /// Random numbers that the server and the predicting client draw alike: a unit reseeds it with the frame of each
    /// input it handles (BaseUnit), so a weapon's scatter (HitscanWeapon) comes out the same on both sides.
    /// </summary>
    public class DeterminsticNetworkRandom
    {
        private uint _state = 1;

        public void SetSeed(uint seed)
        {
            // mix the seed so that neighbouring frames start far apart; xorshift needs a non-zero state. The mix keeps 0 at 0,
            // whose fallback state 1 draws the range's very bottom first (a bot's inputs all carry frame 0: its every shot
            // scattered to the cone's edge), so the seed is offset first, as SplitMix does
            seed += 0x9e3779b9;
            seed ^= seed >> 16;
            seed *= 0x7feb352d;
            seed ^= seed >> 15;
            seed *= 0x846ca68b;
            seed ^= seed >> 16;
            _state = seed == 0 ? 1u : seed;
        }

        /// <summary>
        /// A number in [min, max).
        /// </summary>
        public float Range(float min, float max)
        {
            return min + (max - min) * NextFloat();
        }

        private float NextFloat()
        {
            _state ^= _state << 13;
            _state ^= _state >> 17;
            _state ^= _state << 5;
            return (_state >> 8) * (1f / 16777216f);
        }
    }
}
