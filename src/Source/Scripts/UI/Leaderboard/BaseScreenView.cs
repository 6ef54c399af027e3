using System;
using UnityEngine;

namespace Cobra.Scripts.UI.Leaderboards
{
    /// <summary>
    /// For each Unity lifecycle step, runs the overridable hook and then raises the matching event,
    /// so listeners see a view that is already set up.
    /// </summary>
    public abstract class BaseScreenView : MonoBehaviour
    {
		public event Action Awoke;
        public event Action Started;
        public event Action Enabled;
        public event Action Disabled;
        public event Action Destroyed;
        
        #region Public OverridableMethods

        protected abstract BaseScreenController InitializeController();

        #endregion

        #region Unity Methods

        /// <summary>
        /// Overrides of these Unity methods must call base, or both the hook and the event for that
        /// step are skipped.
        /// </summary>
        protected virtual void Awake()
		{
			// The controller is created before Awoke is raised, so a controller that subscribes in
			// its constructor still receives Awoke.
			InitializeController();
			InitializeView();
			Awoke.SafeInvoke();
		}

		protected virtual void Start()
		{
			StartView();
			Started.SafeInvoke();
		}
		
		/// <summary>
		/// Unity calls OnEnable after Awake and before Start, so Enabled fires ahead of Started on
		/// first activation.
		/// </summary>
		protected virtual void OnEnable()
        {
			EnableView();
			Enabled.SafeInvoke();
		}

		protected virtual void OnDisable()
		{
			DisableView();
			Disabled.SafeInvoke();
        }

        protected virtual void OnDestroy()
        {
            ViewDestroyed();
            Destroyed.SafeInvoke();
        }

        #endregion

        #region Protected OverridableMethods
        
        protected virtual void InitializeView()
        {
			// Example: setting up localization in a dropdown or setting up specific view elements
		}

		protected virtual void StartView()
		{
			// Example: requesting data from a referenced backend of the view
		}

		protected virtual void EnableView()
		{
			// Example: setting up localization in a dropdown or setting up specific view elements
		}

		protected virtual void DisableView()
		{
			// Example: saving the last preference selected
		}

		protected virtual void ViewDestroyed()
		{
			// Example: cleanups functions for when the object get destroyed
		}
	
    #endregion
    }
}
