/*
 * Resolves armory sprites for attributes, abilities, units and the big armory button from arrays
 * filled in the Unity Inspector. Each public static getter returns a promise. When a singleton
 * instance already exists, the getter resolves the promise at once. Otherwise it hands SceneUtil a
 * callback for the ArmoryUI scene and resolves inside that callback, reading the instance again
 * there. The value comes from a private lookup that takes the first array entry matching the key,
 * or null when none matches; nothing here rejects a promise.
 */
using UnityEngine;
using System.Linq;
using Assets.Scripts.Units;
using Assets.Scripts.Types;
using Assets.Abilities;
using RSG;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// Manager in charge of sprites necessary for Armory
    /// </summary>
    public class ArmorySpriteManager : MonoSingleton<ArmorySpriteManager>
    {
        /// <summary>
        /// Entries are matched by Type with FirstOrDefault, so when two entries share a type only
        /// the earlier one is ever used. This array backs both the ability icon lookup and the
        /// ability button lookup.
        /// </summary>
        [SerializeField] private AbilityImageData[] _abilityImageData;
        [SerializeField] private UnitImageData[] _unitImageData;
        [SerializeField] private AttributeImageData[] _attributeImageData;
        /// <summary>
        /// Keyed by the InGame flag rather than an enum, so at most two entries can ever be
        /// reached: the first with InGame true and the first with false.
        /// </summary>
        [SerializeField] private ArmoryBigButtonData[] _armoryBigButtonData;

        /// <summary>
        /// Gets the attribute image.
        /// </summary>
        /// <param name="attributeType">Attribute type.</param>
        public static IPromise<Sprite> GetAttributeImage(SimpleAttributeType attributeType)
        {
            // Created up front so the same object can be returned whether the sprite is available
            // now or only after the deferred callback runs.
            var promise = new Promise<Sprite>();

            // With no instance, the lookup is deferred: the callback passed with
            // SceneType.ArmoryUI reads instance afresh when it runs, instead of using the null
            // seen here.
            if (MonoSingleton<ArmorySpriteManager>.instance == null)
            {
                SceneUtil.EnsureScenesLoadAdditiveBeforeAction(() =>
                {
                    promise.Resolve(MonoSingleton<ArmorySpriteManager>.instance.InternalGetAttributeImage(attributeType));
                }, SceneType.ArmoryUI);
            }
            else
            {
                // Instance present: the promise is resolved before it is returned, so handlers the
                // caller attaches afterwards run as soon as they are added.
                promise.Resolve(MonoSingleton<ArmorySpriteManager>.instance.InternalGetAttributeImage(attributeType));
            }

            return promise;
        }

        /// <summary>
        /// Gets the ability image.
        /// </summary>
        /// <param name="abilityType">Ability type.</param>
        public static IPromise<Sprite> GetAbilityImage(AbilityType abilityType)
        {
            // Same deferred-or-immediate resolution as GetAttributeImage, yielding the
            // AbilityImage of the matching entry.
            var promise = new Promise<Sprite>();

            if (MonoSingleton<ArmorySpriteManager>.instance == null)
            {
                SceneUtil.EnsureScenesLoadAdditiveBeforeAction(() =>
                {
                    promise.Resolve(MonoSingleton<ArmorySpriteManager>.instance.InternalGetAbilityImage(abilityType));
                }, SceneType.ArmoryUI);
            }
            else
            {
                promise.Resolve(MonoSingleton<ArmorySpriteManager>.instance.InternalGetAbilityImage(abilityType));
            }

            return promise;
        }

        /// <summary>
        /// Gets the ability image.
        /// </summary>
        /// <param name="abilityType">Ability type.</param>
        public static IPromise<Sprite> GetAbilityButtonImage(AbilityType abilityType)
        {
            // Uses the same array as GetAbilityImage but resolves with the entry's
            // AbilityButtonImage, so one ability can carry separate icon and button sprites.
            var promise = new Promise<Sprite>();

            if (MonoSingleton<ArmorySpriteManager>.instance == null)
            {
                SceneUtil.EnsureScenesLoadAdditiveBeforeAction(() =>
                {
                    promise.Resolve(MonoSingleton<ArmorySpriteManager>.instance.InternalGetAbilityButtonImage(abilityType));
                }, SceneType.ArmoryUI);
            }
            else
            {
                promise.Resolve(MonoSingleton<ArmorySpriteManager>.instance.InternalGetAbilityButtonImage(abilityType));
            }

            return promise;
        }

        /// <summary>
        /// Gets the unit image.
        /// </summary>
        /// <param name="unitType">Unit type.</param>
        public static IPromise<Sprite> GetUnitImage(UnitType unitType)
        {
            // Same pattern, yielding the matching entry's UniteImage.
            var promise = new Promise<Sprite>();

            if (MonoSingleton<ArmorySpriteManager>.instance == null)
            {
                SceneUtil.EnsureScenesLoadAdditiveBeforeAction(() =>
                {
                    promise.Resolve(MonoSingleton<ArmorySpriteManager>.instance.InternalGetUnitImage(unitType));
                }, SceneType.ArmoryUI);
            }
            else
            {
                promise.Resolve(MonoSingleton<ArmorySpriteManager>.instance.InternalGetUnitImage(unitType));
            }

            return promise;
        }

        /// <summary>
        /// Picks the big-button sprite by the isInGame flag, with the same deferred-or-immediate
        /// resolution as the other getters.
        /// </summary>
        public static IPromise<Sprite> GetArmoryBigButtonSprite(bool isInGame)
        {
            var promise = new Promise<Sprite>();

            if (MonoSingleton<ArmorySpriteManager>.instance == null)
            {
                SceneUtil.EnsureScenesLoadAdditiveBeforeAction(() =>
                {
                    promise.Resolve(MonoSingleton<ArmorySpriteManager>.instance.InternalGetArmoryBigButtonSprite(isInGame));
                }, SceneType.ArmoryUI);
            }
            else
            {
                promise.Resolve(MonoSingleton<ArmorySpriteManager>.instance.InternalGetArmoryBigButtonSprite(isInGame));
            }

            return promise;
        }

        private Sprite InternalGetAttributeImage(SimpleAttributeType attributeType)
        {
            // Linear scan on every call; when no entry matches, FirstOrDefault gives null and the
            // null-conditional turns that into a null sprite instead of throwing.
            var attributeImageData = _attributeImageData.FirstOrDefault(x => x.Type == attributeType);
            return attributeImageData?.AttributeImage;
        }

        private Sprite InternalGetAbilityImage(AbilityType abilityType)
        {
            var abilityImageData = _abilityImageData.FirstOrDefault(x => x.Type == abilityType);
            return abilityImageData?.AbilityImage;
        }

        private Sprite InternalGetAbilityButtonImage(AbilityType abilityType)
        {
            var abilityImageData = _abilityImageData.FirstOrDefault(x => x.Type == abilityType);
            return abilityImageData?.AbilityButtonImage;
        }

        private Sprite InternalGetUnitImage(UnitType unitType)
        {
            var unitImageData = _unitImageData.FirstOrDefault(x => x.Type == unitType);
            return unitImageData?.UniteImage;
        }

        private Sprite InternalGetArmoryBigButtonSprite(bool isInGame)
        {
            var armoryBigButtonData = _armoryBigButtonData.FirstOrDefault(x => x.InGame == isInGame);
            return armoryBigButtonData?.ButtonImage;
        }

        /// <summary>
        /// Both lifecycle hooks are empty because all data comes from the serialized arrays.
        /// </summary>
        protected override void InternalInit()
        {
        }

        protected override void InternalOnDestroy()
        {
        }

        /// <summary>
        /// Serializable so Unity can show these entries as editable rows of the arrays above.
        /// </summary>
        [System.Serializable]
        public class AttributeImageData
        {
            public SimpleAttributeType Type;
            public Sprite AttributeImage;
        }

        [System.Serializable]
        public class AbilityImageData
        {
            public AbilityType Type;
            public Sprite AbilityImage;
            public Sprite AbilityButtonImage;
        }

        [System.Serializable]

        public class UnitImageData
        {
            public UnitType Type;
            public Sprite UniteImage;
        }

        [System.Serializable]
        public class ArmoryBigButtonData
        {
            public bool InGame;
            public Sprite ButtonImage;
        }
    }
}
