/*
 * Gives each Facebook processor a single in-flight promise. Process creates a fresh promise, marks
 * the processor busy, then lets the subclass's InternalProcess do the work and settle the promise
 * through ResolveCurrentProcess or RejectCurrentProcess. A handler attached at creation clears
 * IsProcessing on either outcome. A second Process call while busy returns the existing promise
 * instead of starting another.
 */
using System;
using MideRel.Facebook;
using MideRel.Facebook.DataTypes.SdkCallResults;
using RSG;
using UnityEngine;

namespace MideRel.FacebookFlow.Processors
{
	public abstract class BaseFacebookProcessor : IFailableFacebookProcessor
	{
		#region Constants

		private const string ALREADY_IN_PROCESS_FORMAT = "Processor {0} is already processing";

		#endregion

		#region Members

		protected IFacebookManager FacebookManager;

		private Promise _currentProcessPromise;
		#endregion


		#region Properties

		public bool IsProcessing { get; protected set; }

		public IPromise CurrentProcess
		{
			get { return _currentProcessPromise; }
		}

		public FacebookSdkCallFailReason LastFailReason { get; protected set; }

		#endregion


		#region Ctor
		protected abstract void InternalProcess();

		protected BaseFacebookProcessor(IFacebookManager facebookManager)
		{
			this.FacebookManager = facebookManager;
		}
		#endregion

		#region Methods

		public virtual IPromise Process()
		{
			if (IsProcessing)
			{
				Debug.LogWarningFormat(ALREADY_IN_PROCESS_FORMAT, this.GetType().Name);
				return CurrentProcess;
			}

			// The promise must exist before InternalProcess runs, because a subclass may settle it
			// synchronously, as the initialize processor does when the SDK is already initialized.
			StartProcess();

			InternalProcess();
			return CurrentProcess;
		}

		private void StartProcess()
		{
			_currentProcessPromise = new Promise();
			_currentProcessPromise.Then(ClearProcess).Catch(exception => ClearProcess());

			LastFailReason = FacebookSdkCallFailReason.None;
			IsProcessing = true;
		}

		protected void ResolveCurrentProcess()
		{
			_currentProcessPromise.Resolve();
		}

		protected void RejectCurrentProcess(Exception e = null)
		{
			_currentProcessPromise.Reject(e);
		}

		protected void ClearProcess()
		{
			IsProcessing = false;
		}

		#endregion
	}
}
