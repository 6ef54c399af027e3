/*
 * Shows the player's coins, gems and arena rank progress, and animates them on request. Awake
 * either initializes at once, when PlayerMetaStateClientManager already has a client instance, or
 * waits for its Initialized event. Initialization then binds RefreshPlayerDataUi to
 * PlayerDataUpdated, so later data changes redraw the texts and the rank bar. The tween methods
 * run FastTween coroutines on this component that call SetCurrency, SetPremiumCurrency or SetRank
 * on each step, so intermediate values also land in LastCashAmount and LastPremiumCurrency.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

public class BalanceUI : MonoBehaviour
{
	[Tooltip("The text displaying the player's currency amount")]
	[SerializeField]
	private Text _currencyAmountText;

	[Tooltip("The text displaying the player's premium currency amount")]
	[SerializeField]
	private Text _premiumCurrencyAmountText;

	[Tooltip("The text displaying the player's rank and the rank needed for next arena")]
	[SerializeField]
	private Text _rankAndNextAreanRankText;

	[Tooltip("The currency icon")]
	[SerializeField]
	private Image _currencyIcon;

	[Tooltip("The premium currency icon")]
	[SerializeField]
	private Image _premiumCurrencyIcon;

	[Tooltip("The Rank fill bar")]
	[SerializeField]
	private RectTransform _rankFillBar;

	[Tooltip("Coins icon's animator")]
	[SerializeField]
	private Animator _coinsIconAnimator;

	[Tooltip("Gems icon animator")]
	[SerializeField]
	private Animator _gemsIconAnimator;

	/// <summary>
	/// Latest value passed to SetCurrency, including each intermediate tween step.
	/// </summary>
	private int _lastCashAmount;

	private int _lastPremiumCurrencyAmount;

	public int LastCashAmount => _lastCashAmount;

	public int LastPremiumCurrency => _lastPremiumCurrencyAmount;

	public Text CurrencyAmountText => _currencyAmountText;

	public Text PremiumCurrencyAmountText => _premiumCurrencyAmountText;

	public RectTransform CoinsCurrencyIconRectTransform
	{
		get;
		private set;
	}

	public RectTransform GemsCurrencyIconRectTransform
	{
		get;
		private set;
	}

	private void Awake()
	{
		if (PlayerMetaStateClientManager.ClientInstance != null)
		{
			OnPlayerMetaStateClientManagerInitialized();
		}
		// Subscribed even after an immediate call, so a later Initialized raise runs the handler
		// again; the handler guards against double binding.
		PlayerMetaStateClientManager.Initialized += OnPlayerMetaStateClientManagerInitialized;
		CoinsCurrencyIconRectTransform = _currencyIcon.GetComponent<RectTransform>();
		GemsCurrencyIconRectTransform = _premiumCurrencyIcon.GetComponent<RectTransform>();
	}

	private void OnDestroy()
	{
		if (PlayerMetaStateClientManager.ClientInstance != null)
		{
			PlayerMetaStateClientManager.ClientInstance.PlayerDataUpdated -= RefreshPlayerDataUi;
		}
		PlayerMetaStateClientManager.Initialized -= OnPlayerMetaStateClientManagerInitialized;
	}

	public void PlayCoinIconBump()
	{
		_coinsIconAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.BumpCurrencyIcon);
	}

	public void PlayGemIconBump()
	{
		_gemsIconAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.BumpCurrencyIcon);
	}

	private void OnPlayerMetaStateClientManagerInitialized()
	{
		// Removing before adding keeps exactly one binding, since this handler can run both from
		// Awake and from Initialized; removing a delegate that is not bound does nothing.
		PlayerMetaStateClientManager.ClientInstance.PlayerDataUpdated -= RefreshPlayerDataUi;
		PlayerMetaStateClientManager.ClientInstance.PlayerDataUpdated += RefreshPlayerDataUi;
		PlayerData playerData = PlayerMetaStateClientManager.ClientInstance.PlayerData;
		RefreshPlayerDataUi(playerData);
	}

	public void RefreshPlayerDataUi(PlayerData playerData)
	{
		SetCurrency(playerData.Cash);
		SetPremiumCurrency(playerData.Gems);
		// The rank bounds come from the manager's static PrevMaxRankPoints and MaxRankPoints, not
		// from playerData.
		SetRank(PlayerMetaStateClientManager.PrevMaxRankPoints, playerData.Rank, PlayerMetaStateClientManager.MaxRankPoints);
	}

	public void SetCurrency(int amount)
	{
		_lastCashAmount = amount;
		// N0 formats with group separators and no decimals in the current culture, so 1234567
		// becomes 1,234,567 under en-US.
		_currencyAmountText.text = amount.ToString("N0");
	}

	public void SetPremiumCurrency(int amount)
	{
		_lastPremiumCurrencyAmount = amount;
		_premiumCurrencyAmountText.text = amount.ToString("N0");
	}

	public void RunCoinsBallance(int from, int to, float duration, Action endCallback)
	{
		// The tween calls SetCurrency on each step with a linear ease and is handed endCallback;
		// the coroutine belongs to this component, so it stops if this GameObject is deactivated
		// or destroyed.
		StartCoroutine(FastTween.Tween(from, to, duration, SetCurrency, TweenEases.EaseType.linear, endCallback));
	}

	public void RunGemsBallance(int from, int to, float duration, Action endCallback)
	{
		StartCoroutine(FastTween.Tween(from, to, duration, SetPremiumCurrency, TweenEases.EaseType.linear, endCallback));
	}

	/// <summary>
	/// The fill is the current rank's fraction of the arena band from prevMaxArenaRank to
	/// nextArenaRank, with no clamping: prev 100, current 150 and next 200 give num 100, num2 50
	/// and an x scale of 0.5, while a rank below or above the band gives a scale below 0 or above
	/// 1.
	/// </summary>
	public void SetRank(int prevMaxArenaRank, int currentRank, int nextArenaRank)
	{
		_rankAndNextAreanRankText.text = $"{currentRank}/{nextArenaRank}";
		int num = nextArenaRank - prevMaxArenaRank;
		int num2 = currentRank - prevMaxArenaRank;
		_rankFillBar.localScale = new Vector3((float)num2 / (float)num, 1f, 1f);
	}

	public void SetRankAnimated(RankBarAnimationRequest request, Action endCallback)
	{
		if (request.IsLeveledUp)
		{
			PlayRankAnimationLevelUp(request, endCallback);
		}
		else if (request.IsLeveledDown)
		{
			PlayRankAnimationLevelDown(request, endCallback);
		}
		else
		{
			PlayRankAnimatedNoLevelUp(request, endCallback);
		}
	}

	private void PlayRankAnimatedNoLevelUp(RankBarAnimationRequest request, Action endCallback)
	{
		StartCoroutine(FastTween.Tween(request.CurrentRank, request.NewRank, request.AnimationDuration, delegate(int rank)
		{
			SetRank(request.CurrentPrevArenaMax, rank, request.CurrentArenaMax);
		}, TweenEases.EaseType.linear, endCallback));
	}

	private void PlayRankAnimationLevelUp(RankBarAnimationRequest request, Action endCallback)
	{
		// Two half-duration tweens: the first fills to the old band's top, then the second
		// restarts from the new band's bottom. With band 100–200, rank 180, new band 200–300, new
		// rank 230 and duration 2, the bar goes from 0.8 to 1.0 in one second, then from 0 to 0.3
		// in the next.
		StartCoroutine(FastTween.Tween(request.CurrentRank, request.CurrentArenaMax, request.AnimationDuration / 2f, delegate(int rank)
		{
			SetRank(request.CurrentPrevArenaMax, rank, request.CurrentArenaMax);
		}, TweenEases.EaseType.linear, delegate
		{
			// Started from the first tween's end callback so the two halves run in sequence;
			// endCallback goes only to the second half.
			StartCoroutine(FastTween.Tween(request.NewPrevArenaMax, request.NewRank, request.AnimationDuration / 2f, delegate(int rank)
			{
				SetRank(request.NewPrevArenaMax, rank, request.NewArenaMax);
			}, TweenEases.EaseType.linear, endCallback));
		}));
	}

	private void PlayRankAnimationLevelDown(RankBarAnimationRequest request, Action endCallback)
	{
		// Mirror of level-up: the first half drains to the old band's bottom with the bar at 0,
		// then the second half starts at NewArenaMax, the new band's top with the bar full, and
		// falls to NewRank.
		StartCoroutine(FastTween.Tween(request.CurrentRank, request.CurrentPrevArenaMax, request.AnimationDuration / 2f, delegate(int rank)
		{
			SetRank(request.CurrentPrevArenaMax, rank, request.CurrentArenaMax);
		}, TweenEases.EaseType.linear, delegate
		{
			StartCoroutine(FastTween.Tween(request.NewArenaMax, request.NewRank, request.AnimationDuration / 2f, delegate(int rank)
			{
				SetRank(request.NewPrevArenaMax, rank, request.NewArenaMax);
			}, TweenEases.EaseType.linear, endCallback));
		}));
	}
}
