namespace Cobra.Script.UI.Animation
{
    /// <summary>
    /// Spawns one prefab instance per particle, each flight staggered by the delay. A
    /// ParticlesAmount of 0 spawns nothing.
    /// </summary>
    public class PrefabTrajectoryAnimationRequest : BaseTrajectoryAnimationRequest
    {
        /// <summary>
        /// Total amount of particles to spawn 
        /// </summary>
        public int ParticlesAmount { get; set; }
        /// <summary>
        /// Delay between spawn of each particle
        /// </summary>
        public float DelayBetweenInstantiation { get; set; }
    }
}
