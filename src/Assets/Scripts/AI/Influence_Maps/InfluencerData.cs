/*
 * Pairs a Transform with a base influence value; both are set in the constructor and have private
 * setters.
 */
using UnityEngine;

namespace Assets.Scripts.AI.Influence_Maps
{
    public class InfluencerData
    {
        public InfluencerData(Transform transform, float baseInfluence)
        {
            Transform = transform;
            BaseInfluence = baseInfluence;
        }
        
        public Transform Transform { get; private set; }
        public float BaseInfluence { get; private set; }
    }
}
