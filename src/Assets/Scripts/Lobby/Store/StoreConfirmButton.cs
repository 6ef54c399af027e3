/*
 * Subclasses BaseConfirmButton without adding or overriding any member.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Store
{
    public class StoreConfirmButton : BaseConfirmButton
    {
    }
}
