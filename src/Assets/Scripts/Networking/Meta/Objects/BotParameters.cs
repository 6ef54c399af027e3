using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class BotParameters {

        // The arena these parameters are for.
        public int Rank { get; set; }

        // Seconds between the bot's decisions.
        public float Reaction { get; set; }

        public float ReflectionChance { get; set; }

        public float MindsetStateDuration { get; set; }

        public int MaxRecurringReflections { get; set; }

        public int AbilityLevels { get; set; }
    }
}
