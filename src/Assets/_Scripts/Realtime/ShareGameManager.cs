/*
 * Exposes one static ShareMessage call that forwards the title and message to an
 * AndroidShareGameManager created once in the static constructor, and returns its result.
 */
using MideRel.ShareGame;
using UnityEngine;

namespace Assets.Scripts.Social
{
    public static class ShareGameManager
    {
        private static readonly IShareGameManager _shareGameManager;

        static ShareGameManager()
        {
            _shareGameManager = new AndroidShareGameManager();
        }

        public static bool ShareMessage(string title, string message)
        {
            return _shareGameManager.ShareMessage(title, message);
        }
    }
}
