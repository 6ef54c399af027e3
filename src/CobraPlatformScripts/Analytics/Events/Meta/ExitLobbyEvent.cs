/*
 * Marks leaving the lobby as "Lobby_Exit"; it adds no fields, so beyond its name it carries only
 * what CobraAbstractPlayerEvent supplies.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Meta
{
    [Skip]
    public class ExitLobbyEvent : CobraAbstractPlayerEvent
    {
        public ExitLobbyEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Lobby_Exit"; }
        }
    }
}
