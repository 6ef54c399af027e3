using Cobra.Scripts.Dna.Views;

namespace Cobra.Scripts.Dna.Mediators
{
    // Colors the first pairs of the DNA chain (the player's mutation points of the round); a request made before the
    // chain is built waits for it.
    public class DnaChainController : BaseController
    {
        private readonly DnaChainView _view;

        private int _pairsToColor;

        public DnaChainController(DnaChainView view) : base(view)
        {
            _view = view;
            _view.AnimationRequested += OnAnimationRequested;
            _view.ElementsChainCreated += ColorPairs;
        }

        private void OnAnimationRequested(int numberOfPairsToColor)
        {
            _pairsToColor = numberOfPairsToColor;

            if (_view.IsChainCreated)
            {
                ColorPairs();
            }
        }

        private void ColorPairs()
        {
            for (int i = 0; i < _view.Chain.Elements.Count; i++)
            {
                DnaElementView element = _view.Chain.Elements[i].GetComponent<DnaElementView>();
                if (element != null)
                {
                    element.Controller.SetColored(i < _pairsToColor);
                }
            }
        }

        public override void Dispose()
        {
            _view.AnimationRequested -= OnAnimationRequested;
            _view.ElementsChainCreated -= ColorPairs;
        }
    }
}
