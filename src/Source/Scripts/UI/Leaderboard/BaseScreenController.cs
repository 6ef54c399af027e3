/*
 * Base for controllers paired with a BaseScreenView: the constructor binds the view's five
 * lifecycle events to virtual hooks that subclasses override, and the destroy hook unbinds them
 * again. A non-null view is required, since SetView touches its events right away.
 */
using System;

namespace Cobra.Scripts.UI.Leaderboards
{
	public abstract class BaseScreenController : IDisposable
	{
		private BaseScreenView _baseScreenView;

		protected BaseScreenController(BaseScreenView view)
		{
			SetView(view);
		}

		private void SetView(BaseScreenView view)
		{
			_baseScreenView = view;
			// Removing before adding keeps each handler subscribed exactly once, even if the same
			// view is set more than once.
			_baseScreenView.Awoke -= OnViewAwoke;
			_baseScreenView.Awoke += OnViewAwoke;
			_baseScreenView.Started -= OnViewStarted;
			_baseScreenView.Started += OnViewStarted;
			_baseScreenView.Enabled -= OnViewEnabled;
			_baseScreenView.Enabled += OnViewEnabled;
			_baseScreenView.Disabled -= OnViewDisabled;
			_baseScreenView.Disabled += OnViewDisabled;
			_baseScreenView.Destroyed -= OnViewDestroyed;
			_baseScreenView.Destroyed += OnViewDestroyed;
		}
		
		protected virtual void OnViewAwoke()
		{
		
		}
		
		protected virtual void OnViewStarted()
		{
		
		}
		
		protected virtual void OnViewEnabled()
		{
			
		}
		
		protected virtual void OnViewDisabled()
		{
		
		}

		/// <summary>
		/// Overrides should call this base method, or the view keeps invoking this controller's
		/// handlers.
		/// </summary>
		protected virtual void OnViewDestroyed()
		{
			if (_baseScreenView != null)
			{
				_baseScreenView.Awoke -= OnViewAwoke;
				_baseScreenView.Started -= OnViewStarted;
				_baseScreenView.Enabled -= OnViewEnabled;
				_baseScreenView.Disabled -= OnViewDisabled;
				_baseScreenView.Destroyed -= OnViewDestroyed;
			}
		}

		/// <summary>
		/// Subclasses release their own resources here when disposing is true; the base version
		/// does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{

			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
