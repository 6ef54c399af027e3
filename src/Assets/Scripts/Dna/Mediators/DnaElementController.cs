using Cobra.Scripts.Dna.Views;

namespace Cobra.Scripts.Dna.Mediators
{
    // Colors or greys both balls of one DNA pair.
    public class DnaElementController : BaseController
    {
        private readonly DnaElementView _view;

        public DnaElementController(DnaElementView view) : base(view)
        {
            _view = view;
        }

        public void SetColored(bool isColored)
        {
            _view.FirstBall.SetColored(isColored);
            _view.SecondBall.SetColored(isColored);
        }
    }
}
