using System;
using Cobra.Scripts.Dna.Views;

namespace Cobra.Scripts.Dna.Mediators
{
    // The mediator of a DNA view: it listens to the view and drives it, until the view is destroyed.
    public abstract class BaseController : IDisposable
    {
        protected BaseController(BaseView view)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
