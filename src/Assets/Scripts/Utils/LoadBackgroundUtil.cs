using UnityEngine;

namespace Assets.Scripts.Utils
{
    // The armory screen's background pictures, loaded from Resources when the screen switches sides.
    public static class LoadBackgroundUtil
    {
        private const string BACKGROUNDS_PATH = "Backgrounds/";

        public static Sprite LoadArmoryBackground()
        {
            return Load("ArmoryBackground");
        }

        public static Sprite LoadMonstryBackground()
        {
            return Load("MonstryBackground");
        }

        public static Sprite LoadArmySelectionBackground()
        {
            return Load("ArmySelectionBackground");
        }

        public static Sprite LoadMonsterSelectionBackground()
        {
            return Load("MonsterSelectionBackground");
        }

        private static Sprite Load(string name)
        {
            return Resources.Load<Sprite>(BACKGROUNDS_PATH + name);
        }
    }
}
