using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Cobra.Tests
{
    public class EngineLoopTests : EngineTest
    {
        [Fact]
        public void BounceFollowsItsCurveFrameByFrame()
        {
            var bounce = SceneObject<BounceAnimationController>("Bounce",
                ("_animationCurve", AnimationCurve.Linear(0, 0, 1, 1)),
                ("_animationDuration", 1f),
                ("_bounceAmplitude", 2f));

            EngineLoop.RunFrames(15); // half of the one-second loop at 1/30 s a frame

            Assert.Equal(1f, bounce.transform.localPosition.y, 3);
        }

        [Fact]
        public void BounceWithoutDurationRemovesItself()
        {
            var bounce = SceneObject<BounceAnimationController>("Bounce", ("_animationDuration", 0f));

            var go = bounce.gameObject;

            EngineLoop.Frame();

            Assert.True(bounce == null);
            Assert.True(go.GetComponent<BounceAnimationController>() == null);
        }

        [Fact]
        public void ToggleShowsTheStateThatItIsSwitchedTo()
        {
            var on = new GameObject("On");
            var off = new GameObject("Off");
            var go = new GameObject("Toggle");
            go.SetActive(false);
            go.AddComponent<Toggle>().isOn = true;
            var toggle = go.AddComponent<ToggleOnOff>();
            SetField(toggle, "_onState", on);
            SetField(toggle, "_offState", off);
            go.SetActive(true);
            EngineLoop.Frame();
            Assert.True(on.activeSelf);
            Assert.False(off.activeSelf);

            go.GetComponent<Toggle>().isOn = false; // what a tap on the toggle does

            Assert.False(on.activeSelf);
            Assert.True(off.activeSelf);
        }
    }
}
