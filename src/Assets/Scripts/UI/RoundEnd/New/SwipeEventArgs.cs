/*
 * Turns the raw results of a drag into swipe directions. The constructor receives, for each axis,
 * the cosine between the drag and that axis plus a normalised drag length. A cosine past ±0.5
 * picks a direction and keeps its force, and the two axes are judged independently.
 */
namespace Assets.Scripts.UI.RoundEnd.New
{
    public class SwipeEventArgs 
    {
        private const float HORIZONTAL_TRASHOLD = 0.5f;
        private const float VERTICAL_TRASHOLD = 0.5f;

        public HorizontalSwipeDirection HorizontalDirection { get; private set; }
        public float HorizontalForce { get; private set; }

        public VerticalSwipeDirection VerticalDirection { get; private set; }
        public float VerticalForce { get; private set; }

        public SwipeEventArgs(float hAngle, float hForce, float vAngle, float vForce)
        {
            HorizontalDirection = HorizontalSwipeDirection.None;
            VerticalDirection = VerticalSwipeDirection.None;

            // A cosine of 0.7 gives LeftToRight, and -0.7 gives RightToLeft. A cosine of 0.3
            // leaves None, and HorizontalForce keeps its default of 0. A 45° diagonal (about 0.707
            // on both axes) sets a horizontal and a vertical direction at once.
            if(hAngle > HORIZONTAL_TRASHOLD)
            {
                HorizontalDirection = HorizontalSwipeDirection.LeftToRight;
                HorizontalForce = hForce;
            }
            else if(hAngle < -HORIZONTAL_TRASHOLD)
            {
                HorizontalDirection = HorizontalSwipeDirection.RightToLeft;
                HorizontalForce = hForce;
            }

            if(vAngle > VERTICAL_TRASHOLD)
            {
                VerticalDirection = VerticalSwipeDirection.BottomToTop;
                VerticalForce = vForce;
            }
            else if(vAngle < -VERTICAL_TRASHOLD)
            {
                VerticalDirection = VerticalSwipeDirection.TopToBottom;
                VerticalForce = vForce;
            }
        }
    }
}
