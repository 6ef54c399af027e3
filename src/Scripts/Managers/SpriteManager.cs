/*
 * Declares the serializable records behind Inspector-configured sprite lookups. These cover store
 * currency icons by currency type, coin and gem sprites by amount range, ability outlines and
 * store card frames by rarity, backgrounds by unit meta type, rank badges by rank number, and map
 * icons and backgrounds by map type. Each record pairs a key with one or more sprites and holds no
 * logic.
 */
using Assets.Abilities;
using Assets.Scripts.Managers.Sprites;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using System;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    [System.Serializable]
    public class StoreCurrencyImageData
    {
        public Cobra.Scripts.UI.Store.StoreItemCurrencyType Type;
        public Sprite CurrencyImage;
    }

    [System.Serializable]
    public class StoreCoinsImageData
    {
        /// <summary>
        /// Coin ranges are floats while the gem ranges below are ints; the records do not state
        /// whether the bounds are inclusive.
        /// </summary>
        public float FromAmount;
        public float ToAmount;
        public Sprite CoinsSprite;
    }

    [System.Serializable]
    public class StoreGemsImageData
    {
        public int FromAmount;
        public int ToAmount;
        public Sprite GemsSprite;
    }

    [System.Serializable]
    public class AbilityImageOutlineData
    {
        public AbilityRarityType AbilityRarityType;
        public Sprite AbilityImageOutlineImage;
    }

    /// <summary>
    /// Keyed by UnitMetaType and shaped exactly like UnitTypeBackgroundImageData below.
    /// </summary>
    [System.Serializable]
    public class AbilityTypeBackgroundImageData
    {
        public UnitMetaType UnitMetaType;
        public Sprite UnitTypeBackgroundImage;
    }

    [System.Serializable]
    public class UnitTypeBackgroundImageData
    {
        public UnitMetaType UnitMetaType;
        public Sprite UnitTypeBackgroundImage;
    }

    [System.Serializable]
    public class RankImageData
    {
        public int Rank;
        public Sprite RankImage;
    }

    [System.Serializable]
    public class StoreCardAbilityRarityImageData
    {
        public AbilityRarityType RarityType;
        public Sprite TopFrameSprite;
        public Sprite BottomFrameSprite;
    }

    /// <summary>
    /// Not keyed: it holds one card background for army abilities and one for monster abilities.
    /// </summary>
    [System.Serializable]
    public class StoreCardAbilityBackgroundImageData
    {
        public Sprite ArmyAbilityCardBackground;
        public Sprite MonsterAbilityCardBackground;
    }

    /// <summary>
    /// Wraps a single sprite with no key.
    /// </summary>
    [System.Serializable]
    public class UnitButtonBackground
    {
        public Sprite ButtonBackground;
    }

    [System.Serializable]
    public class MapIconData
    {
        public MapType Type;
        public Sprite MapIconSprite;
    }

    [System.Serializable]
    public class MapIconBackgroundData
    {
        public MapType Type;
        public Sprite MapIconBackgroundSprite;
    }
}
