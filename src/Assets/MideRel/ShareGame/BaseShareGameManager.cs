/*
 * Template for platform share back ends. ShareMessage calls the subclass's ShareGameInternal and
 * turns any exception into a logged entry and a false result instead of throwing.
 */
using System;

using MideRel.Logs;

namespace MideRel.ShareGame
{
	public abstract class BaseShareGameManager : IShareGameManager
	{
		protected BaseShareGameManager()
		{
		}

		protected abstract bool ShareGameInternal(string title, string message);

		public bool ShareMessage(string title, string message)
		{
			try
			{
				return ShareGameInternal(title, message);
			}
			catch (Exception exception)
			{
				JellyLog.Log(String.Format("[ShareGameManager.ShareMessage()] {0}", exception.Message), LogLevelType.Exception);
				return false;
			}
		}
	}
}
