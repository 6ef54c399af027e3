/*
 * Serializable inspector pair that links a maximum arena number to a sprite, exposed through
 * read-only properties.
 */
using UnityEngine;

namespace Assets.Scripts.UI.Social
{
	[System.Serializable]
	public class FriendArenaImageData
	{
		public int MaxArena { get { return _maxArena; } }
		[SerializeField]
		private int _maxArena;

		public Sprite ArenaSprite { get { return _arenaSprite; } }
		[SerializeField]
		private Sprite _arenaSprite;
	}
}
