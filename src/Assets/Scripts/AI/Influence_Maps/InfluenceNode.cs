/*
 * Plain holder pairing a 2D position with an enabled flag.
 */
using UnityEngine;

namespace Assets.Scripts.AI.Influence_Maps
{
    public class InfluenceNode
    {
        public Vector2 Position;
        public bool Enabled;
    }
}
