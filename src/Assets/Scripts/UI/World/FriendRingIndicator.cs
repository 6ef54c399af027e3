/*
 * Colors a ring sprite by a player's in-session relation, with separate serialized colors for
 * plain friends and for squad mates.
 */
using Assets.Scripts.Types;
using UI.World;
using UnityEngine;

namespace Assets.Scripts.UI.World 
{
    // ReSharper disable once CheckNamespace
    public class FriendRingIndicator : RingIndicator
    {
        [SerializeField]
        private Color _friendColor = Color.blue;

        [SerializeField]
        private Color _squadColor = Color.green;
        
        public void BindToFriendType(InSessionFriendType type)
        {
            switch (type)
            {
                case InSessionFriendType.Friend:
                    SpriteRenderer.color = _friendColor;
                    break;
                case InSessionFriendType.SquadMate:
                    SpriteRenderer.color = _squadColor;
                    break;
                default:
                    // Any other enum value throws ArgumentOutOfRangeException instead of leaving
                    // the previous color.
                    throw new System.ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
