/*
 * Flies a burst of coin or gem elements from a UI point to the matching balance icon in the top
 * bar, counts that balance up, and reports completion through a promise. Play first makes sure the
 * MetaTopBar scene is loaded additively, then asks the singleton instance for
 * PlayAnimationPromise, which allows one run at a time by holding _currentPromise. PlayAnimation
 * stores the purchased amount and hands a request to the coins or gems animator. Each arriving
 * element bumps the icon, and the first arrival starts the running balance text. When that text
 * finishes, AnimationEnd fires and OnAnimationEnd resolves and clears the held promise.
 */
using System;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Utils;
using Cobra.Script.UI.Animation;
using RSG;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Cobra.Scripts.UI.Store
{
	public class StoreAnimationsManager : MonoSingleton<StoreAnimationsManager>
	{
		[Tooltip("Camera to render animations"), SerializeField]
		private Camera _animationsCamera;
		[Tooltip("Coins animator"), SerializeField]
		private UiElementTrajectoryAnimator _coinsAnimator;
		[Tooltip("Gems animator"), SerializeField]
		private UiElementTrajectoryAnimator _gemsAnimator;
		[Tooltip("Particles amount used by flying resources animation"), SerializeField]
		private int _particlesAmountToAimate = 10;
		/// <summary>
		/// Used as the spawn delay for coin flights as well as gem flights, and also feeds the
		/// balance count duration.
		/// </summary>
		[Tooltip("Delay between instances of flying gems"), SerializeField, Range(0.01f, 2)]
		private float _delayBetweenGemsParticleInstances = 0.1f;
		[Tooltip("Canvas scaler used to scale animation"), SerializeField]
		private CanvasScaler _animationCanvasScaller;
		[Tooltip("Animation depth position"), SerializeField]
		private Transform _animationDepthTransform;
		
		/// <summary>
		/// Set by PlayAnimation and read later, when the first flying element arrives, as the
		/// amount passed to the balance count.
		/// </summary>
		private int _lastPurchasedCoinsAmount;
		private int _lastPurchasedGemsAmount;
		private Promise _currentPromise;
		public event Action<StoreAnimationType> AnimationEnd;
		public event Action AnimationStart;

		/// <summary>
		/// The returned promise resolves only after the scene load and the instance's promise both
		/// complete. If a run is already in progress, the instance hands back an already-resolved
		/// promise, so this one resolves as soon as the scene is ready.
		/// </summary>
		public static IPromise Play(StoreAnimationType animationType, Vector3 fromUiPosition, int purchasedAmount)
		{
			var playAnimationPromise = new Promise();

			SceneUtil.EnsureScenesLoadAdditive(new int[] { ((int)SceneEnum.MetaTopBar) }).
				Done(() =>
				{
					instance.PlayAnimationPromise(animationType, fromUiPosition, purchasedAmount).Done(() =>
					{
						playAnimationPromise.Resolve();
					});
				});

			return playAnimationPromise;
		}

        public IPromise PlayAnimationPromise(StoreAnimationType animationType, Vector3 fromUiPosition, int purchasedAmount)
        {
	        // A second request while one is running neither queues nor plays; it logs an error and
	        // returns a promise that is already resolved.
	        if (_currentPromise != null)
	        {
		        Debug.LogError("Already have animation promise running!!");
		        var promise = new Promise();
				promise.Resolve();
				return promise;
	        }

	        // Removing before adding keeps exactly one OnAnimationEnd subscription, so the held
	        // promise is resolved once per end event.
	        AnimationEnd -= OnAnimationEnd;
	        AnimationEnd += OnAnimationEnd;

	        _currentPromise = new Promise();

	        PlayAnimation(animationType, fromUiPosition, purchasedAmount);
	        return _currentPromise;
        }

        private void OnAnimationEnd(StoreAnimationType storeAnimationType)
        {
	        AnimationEnd -= OnAnimationEnd;

	        // The field is cleared before resolving so that a callback chained onto this promise
	        // can start another animation without tripping the running guard.
	        var currentPromise = _currentPromise;
	        _currentPromise = null;

	        currentPromise.Resolve();
        }

		public void PlayAnimation(StoreAnimationType animationType, Vector3 fromUiPosition, int purchasedAmount)
		{
			var animator = GetAnimatorByAnimationType(animationType);
			var fromPosition = TransformUiPositionToAnimatorPosition(fromUiPosition);
			var toPosition = GetTargetPositionByAnimationType(animationType);

			// The amount is stored per currency because the animator's first-arrival event, not
			// this call, starts the balance count.
			switch (animationType)
			{
				case StoreAnimationType.Coins:
					_lastPurchasedCoinsAmount = purchasedAmount;
					break;
				case StoreAnimationType.Gems:
					_lastPurchasedGemsAmount = purchasedAmount;
					break;
				default:
					break;
			}

			var animationRequest = new PrefabTrajectoryAnimationRequest
			{
				DelayBetweenInstantiation = _delayBetweenGemsParticleInstances,
				DestroyWhenTargetReached = true,
				FromPosition = fromPosition,
				ToPosition = toPosition,
				ParticlesAmount = _particlesAmountToAimate
			};

			AnimationStart.SafeInvoke(true);
			animator.AnimateWithInstantiatePrefab(animationRequest);
		}

		/// <summary>
		/// Scales a UI point by reference resolution over screen size, takes z from the depth
		/// transform's world position, and converts through the animation camera. Example: a
		/// 1920x1080 reference on a 960x540 screen gives factor (2, 2, 1), so (100, 50) becomes
		/// (200, 100) before ScreenToWorldPoint.
		/// </summary>
		private Vector3 TransformUiPositionToAnimatorPosition(Vector3 uiPosition)
		{
			var scaleFactor = CalculateScaleFactor();

			var screenPoint = uiPosition;
            screenPoint.Scale(scaleFactor);
            
            var animationDepth = _animationDepthTransform.position;
			screenPoint.z = animationDepth.z;

			return _animationsCamera.ScreenToWorldPoint(screenPoint);
		}

		private UiElementTrajectoryAnimator GetAnimatorByAnimationType(StoreAnimationType animationType)
		{
			var animator = (UiElementTrajectoryAnimator) null;

			switch (animationType)
			{
				case StoreAnimationType.Coins :
					animator = _coinsAnimator;
					break;
				case StoreAnimationType.Gems :
					animator = _gemsAnimator;
					break;
				default :
					break;
			}

			return animator;
		}

		/// <summary>
		/// Targets the balance icon's world position, then applies the same conversion as the
		/// source point; an unknown type converts Vector3.zero.
		/// </summary>
		private Vector3 GetTargetPositionByAnimationType(StoreAnimationType animationType)
		{
			var targetPosition = Vector3.zero;

			switch (animationType)
			{
				case StoreAnimationType.Coins :
					targetPosition = BalanceUi.CoinsCurrencyIconRectTransform.transform.position;
					break;
				case StoreAnimationType.Gems :
					targetPosition = BalanceUi.GemsCurrencyIconRectTransform.transform.position;		
					break;
				default :
					break;
			}

			return TransformUiPositionToAnimatorPosition(targetPosition);
		}

		private Vector3 CalculateScaleFactor()
		{
			var scaleFactorX = 1f;
			var referenceResolution = _animationCanvasScaller.referenceResolution;

			scaleFactorX = referenceResolution.x / Screen.width;

			var scaleFactorY = _animationCanvasScaller.referenceResolution.y / Screen.height;
			
			return new Vector3(scaleFactorX, scaleFactorY, 1);
		}

		protected override void InternalInit()
		{
			_coinsAnimator.ElementReachedTarget += OnFlyingCoinReachedTarget;
			_coinsAnimator.FirstTimeReachedTarget += OnFirstFlyingCoinReachedTarget;

			_gemsAnimator.ElementReachedTarget += OnFlyingGemReachedTarget;
			_gemsAnimator.FirstTimeReachedTarget += OnFirstFlyingGemReachedTarget;
		}

		/// <summary>
		/// After the animator events are removed, AnimationEnd and AnimationStart are set to null,
		/// which also drops every outside subscriber.
		/// </summary>
		protected override void InternalOnDestroy()
		{
			_coinsAnimator.ElementReachedTarget -= OnFlyingCoinReachedTarget;
			_coinsAnimator.FirstTimeReachedTarget -= OnFirstFlyingCoinReachedTarget;

			_gemsAnimator.ElementReachedTarget -= OnFlyingGemReachedTarget;
			_gemsAnimator.FirstTimeReachedTarget -= OnFirstFlyingGemReachedTarget;
			
			AnimationEnd = null;
			AnimationStart = null;
		}

		private void OnFlyingCoinReachedTarget()
		{
			BalanceUi.PlayCoinIconBump();
		}

		/// <summary>
		/// Only the first arrival starts the count, so the balance text runs once per flight while
		/// later arrivals just bump the icon.
		/// </summary>
		private void OnFirstFlyingCoinReachedTarget()
		{
			AnimateCoinsBalanceRunningText(_lastPurchasedCoinsAmount, OnRunningBalanceAnimationEnd);
		}

		private void OnFlyingGemReachedTarget()
		{
			BalanceUi.PlayGemIconBump();
		}

		private void OnFirstFlyingGemReachedTarget()
		{
			AnimateGemsBalanceRunningText(_lastPurchasedGemsAmount, OnRunningBalanceAnimationEnd);
		}

		public int AnimatedParticlesAmount {
			get { return _particlesAmountToAimate; }
		}

		public float AnimatedPaticlesDelay
		{
			get { return _delayBetweenGemsParticleInstances; }
		}

		private void AnimateCoinsBalanceRunningText(int toAmount, Action<StoreAnimationType> endCallback)
		{
			// The count lasts as long as the animator reports that the configured number of
			// elements, at the configured delay, take to fly. It starts from the player's current
			// cash.
			var animationDuration = _coinsAnimator.GetFlyingAnimationDurationForAmount(AnimatedParticlesAmount, AnimatedPaticlesDelay);
			var startAmount = PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash;
			BalanceUi.RunCoinsBallance(startAmount, toAmount, animationDuration, () =>
			{
				endCallback.SafeInvoke(StoreAnimationType.Coins);
			});
		}

		private void AnimateGemsBalanceRunningText(int toAmount, Action<StoreAnimationType> endCallback)
		{
			var animationDuration = _gemsAnimator.GetFlyingAnimationDurationForAmount(AnimatedParticlesAmount, AnimatedPaticlesDelay);
			var startAmount = PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems;
			BalanceUi.RunGemsBallance(startAmount, toAmount, animationDuration, () =>
			{
				endCallback.SafeInvoke(StoreAnimationType.Gems);
			});
		}

		/// <summary>
		/// Shared by both currencies; raising AnimationEnd is what lets OnAnimationEnd resolve the
		/// held promise.
		/// </summary>
		private void OnRunningBalanceAnimationEnd(StoreAnimationType animationType)
		{
			AnimationEnd.SafeInvoke(animationType);
		}

		/// <summary>
		/// Read from the MetaTopBarUIManager singleton on every access rather than cached.
		/// </summary>
		private BalanceUI BalanceUi
		{
			get { return MetaTopBarUIManager.instance.BalanceUi; }
		}
	}
}
