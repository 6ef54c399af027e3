/*
 * Shares nothing: it logs the title and message at Log level and returns true, so callers proceed
 * as after a successful share.
 */
using MideRel.Logs;
using UnityEngine;

namespace MideRel.ShareGame
{
	public class EditorShareGameManager : BaseShareGameManager
	{
		public EditorShareGameManager()
		{
		}

		protected override bool ShareGameInternal(string title, string message)
		{
			var msg = string.Format("[EditorShareGameManager.ShareMessage()] : {0} {1}", title, message);
			JellyLog.Log(msg, LogLevelType.Log);
			return true;
		}
	}
}
