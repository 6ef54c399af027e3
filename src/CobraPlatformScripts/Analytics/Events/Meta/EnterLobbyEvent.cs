/*
 * Marks entry into the lobby as "Lobby_Enter"; it adds no fields, so beyond its name it carries
 * only what CobraAbstractPlayerEvent supplies.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Meta
{
    [Skip]
    public class EnterLobbyEvent : CobraAbstractPlayerEvent
    {
        public EnterLobbyEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Lobby_Enter"; }
        }
    }
}
