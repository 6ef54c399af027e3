/*
 * A view that holds two inspector-assigned ball views. When its controller is created, the view
 * keeps it in Controller so other code can reach the element's controller through the view.
 */
using Cobra.Scripts.Dna.Mediators;
using TMPro;
using Types;
using UnityEngine;
using UnityEngine.UI;

namespace Cobra.Scripts.Dna.Views
{
    public class DnaElementView : BaseView
    {
        #region Inspector Variables

        [SerializeField] private DnaBallView _firstBall;
        [SerializeField] private DnaBallView _secondBall;

        #endregion

        #region Properties

        public DnaBallView FirstBall { get { return _firstBall; } }
        public DnaBallView SecondBall { get { return _secondBall; } }
        public DnaElementController Controller { get; private set; }

        #endregion

        protected override BaseController InitializeController() {
            // Controller is set before it is returned, so it is available as soon as controller
            // initialization finishes.
            Controller = new DnaElementController(this); 
            return Controller;
        }
    }
}
