/*
 * Looks up score-screen sprites for units and chests from Inspector-filled arrays, returning the
 * sprite of the first entry whose Type matches, or null when none does. Unlike the armory lookups
 * these are plain instance methods, so callers need a live singleton instance.
 */
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Units;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// Manager in charge of sprites necessary for ScoreScreen
    /// </summary>
    public class ScoreScreenSpriteManager : MonoSingleton<ScoreScreenSpriteManager>
    {
        [SerializeField] private UnitImageData[] _unitImageData;
        [SerializeField] private ChestImageData[] _chestImageData;

        protected override void InternalInit()
        {
        }

        protected override void InternalOnDestroy()
        {
        }

        public Sprite GetUnitImage(UnitType unitType)
        {
            var unitImageData = _unitImageData.FirstOrDefault(x => x.Type == unitType);
            return unitImageData?.UniteImage;
        }

        public Sprite GetChestImage(ChestType chestType)
        {
            var chestImageData = _chestImageData.FirstOrDefault(x => x.Type == chestType);
            return chestImageData?.ChestImage;
        }

        [System.Serializable]
        public class UnitImageData
        {
            public UnitType Type;
            public Sprite UniteImage;
        }
    }

    /// <summary>
    /// Declared at namespace level, outside the manager, unlike UnitImageData.
    /// </summary>
    [System.Serializable]
    public class ChestImageData
    {
        public ChestType Type;
        public Sprite ChestImage;
    }
}
