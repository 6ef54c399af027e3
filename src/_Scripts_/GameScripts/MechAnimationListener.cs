/*
 * Provides a StepAnimation hook that takes a step index; its body is empty.
 */
using UnityEngine;

namespace Assets.Scripts.Units.Army
{
    public class MechAnimationListener : MonoBehaviour
    {
        public void StepAnimation(int step)
        {

        }
    }
}
