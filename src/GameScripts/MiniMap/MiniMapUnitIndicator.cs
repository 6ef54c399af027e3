/*
 * Draws one unit's marker on the minimap for as long as that unit should be shown there. Setup
 * stores the unit, uses its transform as the follow target, records the minimap size and active
 * segment, subscribes to the unit's events and fades the marker in. Each frame, the follow
 * target's world position is converted to minimap space and the marker is placed there. Death, or
 * the unit becoming invisible, fades the marker out and then runs Cleanup, which unsubscribes and
 * destroys the GameObject. Burrowing only fades the marker out, and unburrowing fades it back in.
 */
using UnityEngine;
using Assets.Scripts.Player.Controller;

namespace Assets.Scripts.UI.MiniMap
{
	// A visual representation of a base unit on the minimap
	public class MiniMapUnitIndicator : MiniMapBaseIndicator
	{
		public MiniMapUnitIndicator()
		{
		}
		public BaseUnit BaseUnit
		{
			get
			{
				return _baseUnit;
			}
		}

		private void Update()
		{
			MoveIndicator();
		}

		// Used to change the children's position from the origin of the minimap(left lower corner) to the the center of each gameobject
		// The minimap is rendered from the left lower corner
		private void MoveIndicator()
		{
			// _baseUnit is null before Setup and after Cleanup, so the marker is not moved in
			// either state.
			if (_baseUnit == null)
			{
				return;
			}
			Vector2 targetMinimapPosition = ConvertWorldPositionToMiniMapPosition(FollowTarget.position);
			PositionIndicator(targetMinimapPosition);
		}

		public void Setup(BaseUnit baseUnit, Vector2 miniMapSize, Rect activeSegmentRect)
		{
			_baseUnit = baseUnit;
			FollowTarget = _baseUnit.transform;
			MiniMapSize = miniMapSize;
			ActiveSegmentRect = activeSegmentRect;
			// ClearEventListeners removes each of these subscriptions, so any listener added here
			// needs a matching removal there.
			_baseUnit.Damageable.Died += OnUnitDied;
			_baseUnit.UnitVisibilityChanged += OnUnitVisibilityChanged;
			BaseMonster baseMonster = _baseUnit as BaseMonster;
			// Burrow tracking is hooked up only when the local player's selection controller
			// exists and is not in monster selection; otherwise burrowing leaves the marker shown.
			if (baseMonster && PlayerControllerClient.Me != null && PlayerControllerClient.Me.UnitSelectionControllerClient != null && !PlayerControllerClient.Me.UnitSelectionControllerClient.IsMonsterSelection)
			{
				baseMonster.BurrowedStateChanged += OnBurrowedStateChanged;
			}
			Show();
		}

		public override void Show(System.Action callback = null)
		{
			gameObject.SetActive(true);
			// This cancels any fade that is still running, so only one fade coroutine drives the
			// alpha at a time.
			StopAllCoroutines();
			StartCoroutine(FadeIn(callback));
		}

		public override void Hide(System.Action callback = null, float targetAlpha = 0f)
		{
			StopAllCoroutines();
			StartCoroutine(FadeOut(callback, targetAlpha));
		}

		private void OnBurrowedStateChanged(BaseMonster baseMonster, bool isBurrowed)
		{
			if (isBurrowed)
			{
				Hide(null, 0f);
			}
			else
			{
				Show();
			}
		}

		// When the unit dies destroy the indicator
		private void OnUnitDied(Damageable damageable)
		{
			Hide(Cleanup);
		}

		private void OnUnitVisibilityChanged(BaseUnit baseUnit, bool isVisible)
		{
			if (isVisible)
			{
				return;
			}
			Hide(Cleanup);
		}

		protected override void Cleanup()
		{
			// Listeners are cleared before _baseUnit is nulled because ClearEventListeners reads
			// _baseUnit to find the events.
			ClearEventListeners();
			_baseUnit = null;
			OnDestroyed();
			Destroy(gameObject);
		}

		protected override void ClearEventListeners()
		{
			if (_baseUnit == null)
			{
				return;
			}
			_baseUnit.UnitVisibilityChanged -= OnUnitVisibilityChanged;
			BaseMonster baseMonster = _baseUnit as BaseMonster;
			if (baseMonster)
			{
				baseMonster.BurrowedStateChanged -= OnBurrowedStateChanged;
			}
			// Damageable is checked with Unity's object test because it may already be destroyed
			// when cleanup runs.
			if (_baseUnit.Damageable)
			{
				_baseUnit.Damageable.Died -= OnUnitDied;
			}
		}

		private BaseUnit _baseUnit;
	}
}
