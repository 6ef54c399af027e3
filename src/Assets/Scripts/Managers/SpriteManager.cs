/*
 * Maps game values such as chest type, currency type, purchase amount, ability, unit category,
 * rank and map type to sprites held in arrays filled through the Unity inspector. Most lookups
 * take the first entry whose key field equals the requested value and return its sprite, or null
 * on a miss. Lookups routed through CheckIfFound also log an error on a miss, and the two map
 * lookups add a warning naming the map. Amount lookups scan inclusive ranges in array order. The
 * two ability lookups first read the ability's metadata from DynamicAbilityMetadataManager and key
 * on what it reports.
 */
using Assets.Scripts.Managers.Sprites;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Cobra.Scripts.UI.Store;
using System;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public class SpriteManager : MonoSingleton<SpriteManager>
    {
        [SerializeField]
        private ChestImageData[] _chestImageData;

        [SerializeField]
        private StoreCurrencyImageData[] _storeCurrencyImageData;

        [SerializeField]
        private StoreCoinsImageData[] _storeCoinsImageData;

        [SerializeField]
        private AbilityImageOutlineData[] _abilityImageOutlineData;

        [SerializeField]
        private AbilityTypeBackgroundImageData[] _abilityTypeBackgroundImageData;

        [SerializeField]
        private UnitTypeBackgroundImageData[] _unitTypeBackgroundImageData;

        [SerializeField]
        private RankImageData[] _rankImageData;

        [SerializeField]
        private StoreCardAbilityBackgroundImageData _storeCardBackgroundData;

        [SerializeField]
        private StoreCardAbilityRarityImageData[] _cardRarityFramesData;

        [SerializeField]
        private StoreGemsImageData[] _storeGemsImageData;

        [SerializeField]
        private UnitButtonBackground[] _unitButtonBackground;

        /// <summary>
        /// Light and glow sprites reuse ChestImageData, so their entries are read through the same
        /// ChestImage field as the main chest images.
        /// </summary>
        [SerializeField]
        private ChestImageData[] _lobbyChestLightImageData;

        [SerializeField]
        private ChestImageData[] _lobbyChestGlowImageData;

        [SerializeField]
        private MapIconData[] _mapIconData;
        [SerializeField]
        private MapIconBackgroundData[] _mapIconBackgroundData;

        public StoreCardAbilityRarityImageData GetCardFrameByAbilityRarity(AbilityRarityType rarity)
        {
            // Unlike most keyed lookups here, this one skips CheckIfFound, so a missing rarity is
            // not logged; with duplicate rarities the first entry wins.
            return _cardRarityFramesData.FirstOrDefault(d => d.RarityType == rarity);
        }

        public StoreCardAbilityBackgroundImageData StoreCardAbilityBackground
        {
            get { return _storeCardBackgroundData; }
        }

        /// <summary>
        /// Ranges are inclusive at both ends and the first matching entry in array order wins: with
        /// entries 0–100 and 100–500, an amount of 100 returns the first sprite. Because the amount
        /// is a float, a value like 100.5 against ranges 0–100 and 101–500 falls in a gap and
        /// returns null without any log.
        /// </summary>
        public Sprite GetStoreCoinsImageForAmount(float amount)
        {
            Sprite image = null;

            for (var i = 0; i < _storeCoinsImageData.Length; i++)
            {
                var item = _storeCoinsImageData[i];
                if (amount >= item.FromAmount && amount <= item.ToAmount)
                {
                    image = item.CoinsSprite;
                    break;
                }
            }

            return image;
        }
        
        /// <summary>
        /// Same scan as the coin lookup but over integers: with ranges 1–10 and 11–50, an amount of
        /// 11 returns the second entry's sprite, and an amount outside every range returns null
        /// silently.
        /// </summary>
        public Sprite GetStoreGemsImageForAmount(int amount)
        {
            Sprite image = null;

            for (var i = 0; i < _storeGemsImageData.Length; i++)
            {
                var item = _storeGemsImageData[i];
                if (amount >= item.FromAmount && amount <= item.ToAmount)
                {
                    image = item.GemsSprite;
                    break;
                }
            }

            return image;
        }

        public Sprite GetStoreCurrencyImage(StoreItemCurrencyType currencyType)
        {
            var currencyImage =
                _storeCurrencyImageData.FirstOrDefault(x => x.Type == currencyType);
            // A missing currency type returns null here without the error log the other keyed
            // lookups emit.
            if (currencyImage == null)
                return null;
            return currencyImage.CurrencyImage;
        }


        public Sprite GetChestImage(ChestType chestType)
        {
            return GetChestImageDataByType(chestType, _chestImageData);
        }

        public Sprite GetChestLightSprite(ChestType chestType)
        {
            return GetChestImageDataByType(chestType, _lobbyChestLightImageData);
        }

        public Sprite GetChestGlowSprite(ChestType chestType)
        {
            return GetChestImageDataByType(chestType, _lobbyChestGlowImageData);
        }

        /// <summary>
        /// Shared by the three chest getters; only the source array differs, so all three apply the
        /// same first-match and error-logging rules.
        /// </summary>
        private Sprite GetChestImageDataByType(ChestType chestType, ChestImageData[] chestImageData)
        {
            var imageData = chestImageData.FirstOrDefault(x => x.Type == chestType);
            var found = CheckIfFound(imageData);
            return found ? imageData.ChestImage : null;
        }

        public Sprite GetAbilityImageOutlineImage(AbilityType abilityType)
        {
            // The rarity comes from the ability's metadata, not from the caller, so the outline
            // follows whatever rarity that metadata records for the ability.
            var rarity = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(abilityType).Rarity;
            var imageData = _abilityImageOutlineData.FirstOrDefault(x => x.AbilityRarityType == rarity);
            var found = CheckIfFound(imageData);
            return found ? imageData.AbilityImageOutlineImage : null;
        }
        public Sprite GetAbilityTypeBackgroundImage(AbilityType abilityType)
        {
            var metadata = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(abilityType);
            // Any unit type that IsMonsterUnitType does not report as a monster is treated as
            // Army, so only two background entries are ever looked up.
            var type = metadata.UnitType.IsMonsterUnitType() ? UnitMetaType.Monster : UnitMetaType.Army;
            var imageData = _abilityTypeBackgroundImageData.FirstOrDefault(x => x.UnitMetaType == type);
            var found = CheckIfFound(imageData);
            return found ? imageData.UnitTypeBackgroundImage : null;
        }
        public Sprite GetUnitTypeBackgroundImage(UnitMetaType unitMetaType)
        {
            var imageData = _unitTypeBackgroundImageData.FirstOrDefault(x => x.UnitMetaType == unitMetaType);
            var found = CheckIfFound(imageData);
            return found ? imageData.UnitTypeBackgroundImage : null;
        }
        public Sprite GetRankImage(int rank)
        {
            // Only an exact rank match is returned; with entries for ranks 1 to 5, a rank of 7
            // logs an error and returns null rather than falling back to a nearby rank.
            var imageData = _rankImageData.FirstOrDefault(x => x.Rank == rank);
            var found = CheckIfFound(imageData);
            return found ? imageData.RankImage : null;
        }
        public Sprite GetUnitButtonBackground(bool isSelected)
        {
            // Relies on array order: index 0 holds the unselected background and index 1 the
            // selected one, so the array needs at least two entries or this throws
            // IndexOutOfRangeException.
            return isSelected ? _unitButtonBackground[1].ButtonBackground : _unitButtonBackground[0].ButtonBackground;
        }

        public Sprite GetMapIconImage(MapType mapType)
        {
            var imageData = _mapIconData.FirstOrDefault(x => x.Type == mapType);
            var found = CheckIfFound(imageData);

            // A missing map icon therefore logs twice: the generic error from CheckIfFound, then
            // this warning with the map type.
            if (!found)
            {
                Debug.LogWarning(String.Format("Map Icon was not found: name - {0}", mapType));
            }

            return found ? imageData.MapIconSprite : null;
        }

        public Sprite GetMapIconBackgroundImage(MapType mapType)
        {
            var imageData = _mapIconBackgroundData.FirstOrDefault(x => x.Type == mapType);
            var found = CheckIfFound(imageData);

            if (!found)
            {
                Debug.LogWarning(String.Format("Map Icon background was not found: name - {0}", mapType));
            }

            return found ? imageData.MapIconBackgroundSprite : null;
        }

        /// <summary>
        /// Takes object so every data type can share it; the error text names neither the lookup
        /// nor the key, so the map-icon warnings are the only misses that identify what was
        /// missing.
        /// </summary>
        private bool CheckIfFound(object o)
        {
            if (o == null)
            {
                Debug.LogError("Image Not Found, SpriteManager");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Left empty: every sprite comes from serialized fields, so there is nothing to set up
        /// when the singleton initializes.
        /// </summary>
        protected override void InternalInit()
        {
            
        }

        protected override void InternalOnDestroy()
        {
        }
    }

}
