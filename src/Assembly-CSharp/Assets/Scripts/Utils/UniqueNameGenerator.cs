/*
 * Builds random display names with UnityEngine.Random. Bot names take one first name, randomly
 * lowercased, with an optional capital letter and number added. Player names join an adjective to
 * a noun and may add a number.
 */
using Beebyte.Obfuscator;
using UnityEngine;

namespace Utils {
    [Skip]
    public static class UniqueNameGenerator {
        private static readonly string[] _realNames = {"Hannah", "Maya", "Julie", "Marie", "Emily", "Sharon", "Lina", "Ella", "Grace", "Karen", "Zoe", "Lilly", "David", "Ben", "John", "Frank", "Hans", "Alex", "Dima", "Thomas", "Ethan", "Noah", "Martin", "Andrea", "Marc", "Joe", "Maria", "Max", "James", "Jack", "Pete", "Tom", "Jacques", "Pierre", "Philippe", "Clair", "Eddie", "George", "Dana", "Shelly", "Stan", "Eric"};
        private static readonly string[] _fakeNames = {"Aseia", "Frilillan", "Asterid", "Galoadia", "Seildan", "Freirith", "Nydorev", "Tedrinnor", "Yeicia", "Ziaand", "Prin", "Nydoegan", "Greria", "Dryssa", "Dret", "Qigobwyn", "Ethaudda", "Erohard", "Galalessa", "Gwetram", "Afalecien"};
        private static readonly string[] _adjectives = {"Superb", "Military", "Toxic", "Magnetic", "Ultimate", "Mighty", "Blind", "Crimson", "Average", "Famous", "Wounded", "Deadly", "Death", "Danger", "Massive", "Big", "Tiny", "Small", "Metal", "Shiny", "Rusty", "Awesome", "Long", "Short", "Clean", "Black", "Blue", "Red", "Green", "White", "Dead", "Brave", "Proud", "Angry", "Mad", "Scary"};
        private static readonly string[] _nouns = {"Bullet", "Chameleon", "Smasher", "Monkey", "Freak", "Blaze", "Tornado", "Defender", "Cyborg", "Machine", "Storm", "Dragon", "Shield", "Bomb", "Sword", "Gun", "Flame", "Tank", "Jet", "Mech", "Ally", "Ship", "Penny", "Soldier", "Fighter", "Danger", "Fire", "Fight", "Major", "Rifle", "Grunt", "Robot", "Army", "Killer", "War", "Clash", "Crash", "Kaiju", "Monster"};

        public static string GenerateBotName() {
            return InternalGenerateName();
        }

        public static string GeneratePlayerName() {
            return InternalGenerateDescriptiveName();
        }

        /// <summary>
        /// Neither public method passes this flag, so the fake-name list is only used if a caller
        /// passes false.
        /// </summary>
        private static string InternalGenerateName(bool useRealNames = true) {
            var entry = string.Empty;
            var names = useRealNames ? _realNames : _fakeNames;

            // Integer Random.Range excludes its maximum, so Range(0, 2) gives an even chance of
            // lowercasing, and Range(0, names.Length) can pick every index.
            entry = Random.Range(0, 2) == 0 ? names[Random.Range(0, names.Length)].ToLower() : names[Random.Range(0, names.Length)];

            // One name in three gets an uppercase letter; Range(65, 90) yields codes 65 to 89,
            // which is 'A' through 'Y', so 'Z' never appears.
            entry += Random.Range(0, 3) == 0 ? ((char) Random.Range(65, 90)).ToString() : string.Empty;
            // One name in four gets a number from 1 to 999, also drawn with an exclusive maximum.
            entry += Random.Range(0, 4) == 0 ? Random.Range(1, 1000).ToString() : string.Empty;

            return entry;
        }

        private static string InternalGenerateDescriptiveName() {
            var entry = string.Empty;

            // For example, "Superb" plus "Bullet" gives "SuperbBullet", and the one-in-four suffix
            // can turn it into "SuperbBullet731".
            entry = _adjectives[Random.Range(0, _adjectives.Length)] + _nouns[Random.Range(0, _nouns.Length)];
            entry += Random.Range(0, 4) == 0 ? Random.Range(1, 1000).ToString() : string.Empty;
            return entry;
        }
    }
}
