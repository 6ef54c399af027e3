/*
 * Shows the rewards half of the score screen. Initialize must be called once: it builds an effect
 * record for each reward container (star, monster and army boxes, cash, rank) and maps each
 * container to its record. ApplyRewards then fills the texts, rank and cash amounts, the DNA
 * chain, the mutation shader level and the stats popup, and turns chest containers on or off.
 * DisplayRewardedItems later walks the map in a coroutine and plays the particles and animator
 * trigger of each active container, with a delay between them. ResetState stops that coroutine,
 * resets the animators, clears the texts and hides the chest containers, effect cameras and listed
 * canvas groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Utils;
using Cobra.Scripts.Dna.Views;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.ScoreScreen
{
    /// <summary>
    /// Score screen rewards view.
    /// </summary>
    public class ScoreScreenRewardsView : MonoBehaviour
    {
        /// <summary>
        /// Per-item effect settings. RewardedAmount together with PlayIfNegative decides whether
        /// the particles play.
        /// </summary>
        private class RewardedItemEffectParamters
        {
            public Animator ItemAnimator { get; set; }
            public ParticleSystem ParticleSystem { get; set; }
            public int RewardedAmount { get; set; }
            public bool PlayIfNegative { get; set; }
        }

        /// <summary>
        /// 6 mutation points map onto 8 coloured DNA pairs. The mutation shader level is also
        /// divided by 6.
        /// </summary>
        private const float MAX_NUMBER_OF_DNA_PAIRS_TO_COLOR = 8f;
        private const float MAX_NUMBER_OF_MUTATION_POINTS = 6f;
        private const string MUTATION_LEVEL_PROPERTY_NAME = "_Mutation_Level";
        /// <summary>
        /// Alpha given to the star chest icon while the chest is not yet earned.
        /// </summary>
        private const float STAR_CHEST_UNAVAILABLE_ALPHA = 0.5f;
        
        [SerializeField, Tooltip("Text displays rank amount")]
        private TextMeshProUGUI _rankText;
        [SerializeField, Tooltip("Text displays coins amount")]
        private TextMeshProUGUI _coinsText;
        [SerializeField, Tooltip("Text displays star points amount")]
        private TextMeshProUGUI _starPoints;
        [SerializeField, Tooltip("Text displays army box type text")]
        private TextMeshProUGUI _armyBoxTypeText;

        // Rewarded chests containers and animators

        [SerializeField, Tooltip("Star box container")]
        private GameObject _starBoxContainer;
        [SerializeField, Tooltip("Star box rewarded item animator")]
        private Animator _starBoxAnimator;
        [SerializeField, Tooltip("Monster box container")]
        private GameObject _monsterBoxContainer;
        [SerializeField, Tooltip("Monster box rewarded item animator")]
        private Animator _monsterBoxAnimator;
        [SerializeField, Tooltip("Army box container")]
        private GameObject _armyBoxContainer;
        [SerializeField, Tooltip("Army box rewarded item animator")]
        private Animator _armyBoxAnimator;
        [SerializeField, Tooltip("Army box image")]
        private Image _armyBoxImage;
        [SerializeField, Tooltip("Cash container")]
        private GameObject _cashContainer;
        [SerializeField, Tooltip("Cash rewarded item animator")]
        private Animator _cashAnimator;
        [SerializeField, Tooltip("Rank container")]
        private GameObject _rankContainer;
        [SerializeField, Tooltip("Rank rewarded item animator")]
        private Animator _rankAnimator;

        // Rewarded chests particle systems and cameras

        [SerializeField, Tooltip("Star box effect particle syste")]
        private ParticleSystem _starBoxParticleSystem;
        [SerializeField, Tooltip("Camera rendering star box effect")]
        private GameObject _startBoxEffectCamera;
        [SerializeField, Tooltip("Monster box effect particle syste")]
        private ParticleSystem _monsterBoxParticleSystem;
        [SerializeField, Tooltip("Camera rendering monster box effect")]
        private GameObject _monsterBoxEffectCamera;
        [SerializeField, Tooltip("Army box effect particle syste")]
        private ParticleSystem _armyBoxParticleSystem;
        [SerializeField, Tooltip("Camera rendering army box effect")]
        private GameObject _armyBoxEffectCamera;
        [SerializeField, Tooltip("Cash effect particle system")]
        private ParticleSystem _cashParticleSystem;
        [SerializeField, Tooltip("Cash effect camera")]
        private GameObject _cashEffectCamera;
        [SerializeField, Tooltip("Rank effect particle system")]
        private ParticleSystem _rankParticleSystem;
        [SerializeField, Tooltip("Rank effect camera")]
        private GameObject _rankEffectCamera;

        [Tooltip("DNA view")]
        [SerializeField]
        private DnaChainView _dnaChainView;

        [SerializeField, Tooltip("Reference to stats popup")]
        private ScoreScreenStatsPopup _statsPopup;
        [SerializeField, Tooltip("Camera rendering mutation level")]
        private GameObject _mutaitonLevelCameraObject;
        [SerializeField, Tooltip("Mutation soldier's renderer")]
        private Renderer _mutationSoldierRenderer;
        
        [Tooltip("Color to use when rank amount is positive")]
        [SerializeField]
        private Color _positiveRankColor;


        [Tooltip("Canvas groups to zero alphas")]
        [SerializeField]
        private CanvasGroup[] _canvasGroupToCloseOnExit;


        [SerializeField, Tooltip("Container containing elements present current stars amount")]
        private GameObject _startChestInProgressContainer;
        [Tooltip("Container containing elements that indicate star chest availability")]
        [SerializeField]
        private GameObject _starChestAvailableContainer;
        [Tooltip("Star chest icon image")]
        [SerializeField]
        private Image _starChestImage;

        /// <summary>
        /// Created in Initialize. The same objects are the values of _itemToEffectParameters, so
        /// changes made in ApplyRewards are visible to the display coroutine.
        /// </summary>
        private RewardedItemEffectParamters _starBoxEffectParameters;
        private RewardedItemEffectParamters _monsterBoxEffectParameters;
        private RewardedItemEffectParamters _armyBoxEffectParameters;
        private RewardedItemEffectParamters _cashEffectParameters;
        private RewardedItemEffectParamters _rankEffectParameters;

        /// <summary>
        /// Non-null only while DisplayRewardedItemsInternal runs, so a new run or a reset can stop
        /// the current one.
        /// </summary>
        private Coroutine _displayRewardedItemsCoroutine;

        /// <summary>
        /// Keys are the reward containers. A container's active state at display time decides
        /// whether its effect plays.
        /// </summary>
        private IDictionary<GameObject, RewardedItemEffectParamters> _itemToEffectParameters
            = new Dictionary<GameObject, RewardedItemEffectParamters>();

        /// <summary>
        /// Gets a value indicating whether this instance is stats popup visible.
        /// </summary>
        /// <value><c>true</c> if this instance is stats popup visible; otherwise, <c>false</c>.</value>
        public bool IsStatsPopupVisible
        {
            get
            {
                // Reads the popup's own IsVisible, which OnShowStatisticsButtonClick uses to
                // toggle.
                return this._statsPopup.IsVisible;
            }
        }

        /// <summary>
        /// Toggles the statistics popup visibility.
        /// </summary>
        public void OnShowStatisticsButtonClick()
        {
            this.SetStatisticsPopupVisibility(!this._statsPopup.IsVisible);
        }

        /// <summary>
        /// Sets the statistics popup visibility.
        /// </summary>
        /// <param name="isVisible">If set to <c>true</c> is visible.</param>
        public void SetStatisticsPopupVisibility(bool isVisible)
        {
            // Visibility is set by activating or deactivating the popup's GameObject.
            this._statsPopup.gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Close.
        /// </summary>
        public void Close()
        {
            // Hides the mutation camera. The DNA view is hidden only if its chain was created.
            this._mutaitonLevelCameraObject.SetActive(false);
            
            if (this._dnaChainView.IsChainCreated)
            {
                this._dnaChainView.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Initialize.
        /// </summary>
        public void Initialize()
        {
            // Dictionary.Add throws on a duplicate key, so calling Initialize a second time fails
            // at this first Add. Chests use amount 1 and always play their particles.
            this._starBoxEffectParameters = new RewardedItemEffectParamters()
            {
                ItemAnimator = this._starBoxAnimator,
                ParticleSystem = this._starBoxParticleSystem,
                PlayIfNegative = true,
                RewardedAmount = 1
            };
            
            this._itemToEffectParameters.Add(this._starBoxContainer, this._starBoxEffectParameters);
            
            this._monsterBoxEffectParameters = new RewardedItemEffectParamters()
            {
                ItemAnimator = this._monsterBoxAnimator,
                ParticleSystem = this._monsterBoxParticleSystem,
                PlayIfNegative = true,
                RewardedAmount = 1
            };
            
            this._itemToEffectParameters.Add(this._monsterBoxContainer, this._monsterBoxEffectParameters);
            
            this._armyBoxEffectParameters = new RewardedItemEffectParamters()
            {
                ItemAnimator = this._armyBoxAnimator,
                ParticleSystem = this._armyBoxParticleSystem,
                PlayIfNegative = true,
                RewardedAmount = 1
            };
            
            this._itemToEffectParameters.Add(this._armyBoxContainer, this._armyBoxEffectParameters);

            // Cash starts at 0 and PlayIfNegative is true, so its particles play whatever amount
            // ApplyRewards writes.
            this._cashEffectParameters = new RewardedItemEffectParamters()
            {
                ItemAnimator = this._cashAnimator,
                ParticleSystem = this._cashParticleSystem,
                PlayIfNegative = true,
                RewardedAmount = 0
            };
            
            this._itemToEffectParameters.Add(this._cashContainer, this._cashEffectParameters);

            // Rank is the only item with PlayIfNegative false, so its particles play only when
            // GainedRank is above 0.
            this._rankEffectParameters = new RewardedItemEffectParamters()
            {
                ItemAnimator = this._rankAnimator,
                ParticleSystem = this._rankParticleSystem,
                PlayIfNegative = false,
                RewardedAmount = 0
            };

            this._itemToEffectParameters.Add(this._rankContainer, this._rankEffectParameters);
        }

        /// <summary>
        /// Resets state.
        /// </summary>
        public void ResetState()
        {
            // The coroutine is stopped first so it cannot trigger display animations after the
            // reset triggers below.
            this.StopRewardedItemsCoroutine();
            
            foreach (var effectParameters in this._itemToEffectParameters)
            {
                effectParameters.Value.ItemAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ResetRewardItem);
            }

            this._statsPopup.gameObject.SetActive(false);

            // Only the chest containers are hidden; the cash and rank containers keep their active
            // state.
            this._starBoxContainer.SetActive(false);
            this._monsterBoxContainer.SetActive(false);
            this._armyBoxContainer.SetActive(false);
         
            // Chained assignment clears the three texts.
            this._starPoints.text
                = this._rankText.text
                    = this._coinsText.text
                        = string.Empty;

            this._startBoxEffectCamera.SetActive(false);
            this._monsterBoxEffectCamera.SetActive(false);
            this._armyBoxEffectCamera.SetActive(false);
            this._mutaitonLevelCameraObject.SetActive(false);
            // Every listed group goes to alpha 0, whatever its current value.
            foreach (var canvasGroup in this._canvasGroupToCloseOnExit)
            {
                canvasGroup.alpha = 0f;
            }
        }

        /// <summary>
        /// Applies the rewards data.
        /// </summary>
        /// <param name="model">Model.</param>
        public void ApplyRewards(ScoreScreenRewardsModel model)
        {
            // The rank colour is set to the positive colour whatever the sign of GainedRank.
            this._rankText.color = this._positiveRankColor;
            
            // This amount decides whether the rank particles play during DisplayRewardedItems.
            this._rankEffectParameters.RewardedAmount = model.GainedRank;
            this._rankText.text
                = model.GainedRank.ToString();

            this._coinsText.text
                = model.GainedCoins.ToString();

            this._cashEffectParameters.RewardedAmount = model.GainedCoins;

            // The view is activated before PlayAnimation. Close hides it again only if its chain
            // was created.
            this._dnaChainView.gameObject.SetActive(true);
            this._dnaChainView.PlayAnimation(
                this.NumberOfDnaPairsToColor(model.MutationPoints));

            // This value is not clamped, unlike the DNA count. For example, 3 points give 0.5 and
            // 9 points give 1.5.
            var normalizedMutationLevel = model.MutationPoints / MAX_NUMBER_OF_MUTATION_POINTS;

            var mutationScreenMaterial = this._mutationSoldierRenderer.material;

            mutationScreenMaterial.SetFloat(
                Shader.PropertyToID(MUTATION_LEVEL_PROPERTY_NAME),
                normalizedMutationLevel
            );

            this._statsPopup.ApplyData(model.RoundStats);

            // Sets the active state of the chest containers, which DisplayRewardedItemsInternal
            // later checks.
            this.DisplayRewardedChests(
                model.IsMonsterChestReceived,
                model.IsStarChestReceived,
                model.IsArmyChestReceived,
                model.ReceivedArmyChestType,
                model.GainedStars
            );
        }

        private int NumberOfDnaPairsToColor(float mutationPoints)
        {
            // Mutation points are clamped to 0..6, scaled to 0..8 and rounded. For example, 3
            // points give 4 pairs, 5 points give 6.67 and round to 7, and -2 gives 0.
            var normalized = Mathf.Clamp(mutationPoints, 0f, MAX_NUMBER_OF_MUTATION_POINTS) / MAX_NUMBER_OF_MUTATION_POINTS;
            return (int)Mathf.Round(normalized * MAX_NUMBER_OF_DNA_PAIRS_TO_COLOR);
        }

        private void DisplayRewardedChests(bool receivedMonsterChest, bool receivedStarChest, bool armyChestReceived, 
            ChestType receivedArmyChest, int gainedStars)
        {
            // The star box reads the client's current crown points, so it should run before those
            // points include this round.
            this.ConfigMonsterBox(receivedMonsterChest);
            this.ConfigStarBox(gainedStars, receivedStarChest);
            this.ConfigArmyBox(armyChestReceived, receivedArmyChest);
        }

        private void ConfigMonsterBox(bool recivedMonsterChest)
        {
            // The container follows the flag, but the effect camera is turned on either way.
            var shouldBeActive = recivedMonsterChest;
            
            this._monsterBoxContainer.SetActive(shouldBeActive);
            this._monsterBoxEffectCamera.SetActive(true);
        }

        private void ConfigArmyBox(bool armyChestReceived, ChestType receivedArmyChest)
        {
            // With no army chest, both the container and the camera stay as ResetState left them,
            // inactive.
            if (!armyChestReceived)
            {
                return;
            }

            this._armyBoxContainer.SetActive(true);
            this._armyBoxEffectCamera.SetActive(true);

            // The label is the enum member name followed by " Box".
            this._armyBoxTypeText.text = $"{receivedArmyChest.ToString()} Box";
            this._armyBoxImage.sprite = MonoSingleton<ScoreScreenSpriteManager>.instance.GetChestImage(receivedArmyChest);
        }

        private void ConfigStarBox(int starPointsAmount, bool receivedStarChest)
        {
            // For example, with 8 stored points, 3 gained and a maximum of 10, the total is 11,
            // which reaches the maximum and counts as a received chest.
            var actualStarPoints = PlayerMetaStateClientManager.CrownChestPoints + starPointsAmount;

            var chestReceived = receivedStarChest || actualStarPoints >= PlayerMetaStateClientManager.CrownChestMaxPoints;
            // With zero total points and no chest, the star box stays hidden.
            var shouldBeActive = actualStarPoints > 0 || chestReceived;

            this._starBoxContainer.SetActive(shouldBeActive);
            this._startBoxEffectCamera.SetActive(true);
            this._starPoints.text = actualStarPoints.ToString();

            // container with the current stars amount
            // deactivates when there is enough star points to receive a chest
            this._startChestInProgressContainer.SetActive(actualStarPoints > 0 && !chestReceived);

            // indicates chest availability
            this._starChestAvailableContainer.SetActive(chestReceived);

            // The icon is at half alpha until a chest is received, and at full alpha after.
            var starChestAlpha = !chestReceived ? STAR_CHEST_UNAVAILABLE_ALPHA : 1;
            var starChestColor = this._starChestImage.color;
            starChestColor.a = starChestAlpha;
            this._starChestImage.color = starChestColor;
        }

        /// <summary>
        /// Displays the rewarded items.
        /// </summary>
        /// <param name="delay">Show animation delay.</param>
        public void DisplayRewardedItems(float delay)
        {
            // Only one display run exists at a time; a new call restarts the sequence from the
            // first item.
            this.StopRewardedItemsCoroutine();

            this._displayRewardedItemsCoroutine = this.StartCoroutine(
                this.DisplayRewardedItemsInternal(
                    delay,
                    () =>
                    { this._displayRewardedItemsCoroutine = null; }
                )
            );
        }

        private void StopRewardedItemsCoroutine()
        {
            if (this._displayRewardedItemsCoroutine == null)
            {
                return;
            }

            this.StopCoroutine(this._displayRewardedItemsCoroutine);
            this._displayRewardedItemsCoroutine = null;
        }

        private IEnumerator DisplayRewardedItemsInternal(float delay, Action callback = null)
        {
            foreach (var effectParameter in _itemToEffectParameters)
            {
                // Inactive containers, such as chests not received, are skipped with no delay.
                if (!effectParameter.Key.activeInHierarchy)
                {
                    continue;
                }

                // Effects are skipped only when both are true: the amount is zero or less and
                // PlayIfNegative is false. In practice that means rank with no gain. The animator
                // trigger still fires.
                var dismissEffect = effectParameter.Value.RewardedAmount <= 0 && !effectParameter.Value.PlayIfNegative;

                if (!dismissEffect)
                {
                    // Play(true) also starts the particle system's child systems.
                    effectParameter.Value.ParticleSystem.Play(true);                    
                }
                effectParameter.Value.ItemAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.DisplayRewardedItem);

                // The wait comes after each shown item. For example, 3 active items with a 0.5 s
                // delay take 1.5 s before the callback.
                yield return new WaitForSeconds(delay);
            }

            callback.SafeInvoke(true);
        }
    }
}
