using Cobra.Scripts.Dna.Mediators;
using UnityEngine;

namespace Cobra.Scripts.Dna.Views
{
    // A view of the DNA chain: on Awake it makes its controller (the mediator that drives it) and sets itself up.
    public abstract class BaseView : MonoBehaviour
    {
        protected BaseController BaseController { get; private set; }

        protected abstract BaseController InitializeController();

        protected virtual void Awake()
        {
            BaseController = InitializeController();
            InitializeView();
        }

        protected virtual void InitializeView()
        {
        }

        protected virtual void OnDestroy()
        {
            BaseController.Dispose();
        }
    }
}
