using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Round
{
    // The round's heatmap, sent by the game server when the round ends: the winning team, where each human player's
    // unit went (with its score and damage) and where units died, as JSON.
    [Skip]
    public class HeatmapRoundEvent : BaseRoundEvent
    {
        public HeatmapRoundEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Heatmap_Round"; }
        }

        public string WinningTeam
        {
            get; set;
        }

        public string Units
        {
            get; set;
        }

        public string Deaths
        {
            get; set;
        }
    }
}
