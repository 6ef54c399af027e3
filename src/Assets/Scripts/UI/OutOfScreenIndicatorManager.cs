/*
 * Keeps at most one OutOfScreenIndicator per target transform, creating each from a prefab
 * parented under this singleton. New indicators take the current _isActive state. SetActive(true)
 * is called when the local unit spawns as an army unit type. An indicator is removed when its
 * target's Damageable raises Died, and all of them are destroyed when the round ends on the
 * client. The handlers are subscribed in InternalInit and removed in InternalOnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using StateMachine.Base;
using UnityEngine;

namespace Assets.Scripts.UI
{
   public class OutOfScreenIndicatorManager : MonoSingleton<OutOfScreenIndicatorManager>
   {
      [SerializeField]
      [Tooltip("The prefab of the out of screen indicator component")]
      private OutOfScreenIndicator _outOfScreenIndicatorPrefab;

      /// <summary>
      /// The only registry of live indicators. Lookups by TargetTransform are linear searches.
      /// </summary>
      private readonly List<OutOfScreenIndicator> _outOfScreenIndicators = new List<OutOfScreenIndicator>();
      /// <summary>
      /// Starts false, so indicators created before an army unit spawns stay hidden until
      /// SetActive(true).
      /// </summary>
      private bool _isActive;

      protected override void InternalInit()
      {
         PlayerControllerClient.LocalUnitSpawned += OnLocalUnitSpawned;
         BaseRoundOverState.RoundOverClient += OnRoundOverClient;
      }

      protected override void InternalOnDestroy()
      {
         PlayerControllerClient.LocalUnitSpawned -= OnLocalUnitSpawned;
         BaseRoundOverState.RoundOverClient -= OnRoundOverClient;
      }

      /// <summary>
      /// Only army unit types turn indicators on. Nothing in this class calls SetActive(false).
      /// </summary>
      private void OnLocalUnitSpawned()
      {
         if (PlayerControllerClient.Me.Unit.Type.IsArmyUnitType())
         {
            SetActive(true);
         }
      }

      /// <summary>
      /// Returns null for a null target and the existing indicator for a transform that is already
      /// bound. Callers can therefore call it repeatedly, for example to Pulse the same indicator.
      /// </summary>
      public OutOfScreenIndicator BindToTarget(Transform targetTransform)
      {
         if (targetTransform == null)
         {
            return null;
         }

         OutOfScreenIndicator outOfScreenIndicator = _outOfScreenIndicators.FirstOrDefault((screenIndicator) => screenIndicator.TargetTransform == targetTransform);
         if(outOfScreenIndicator != null)
         {
            return outOfScreenIndicator;
         }

         OutOfScreenIndicator indicator = Instantiate(_outOfScreenIndicatorPrefab);
         // Passing false keeps the prefab's local position, rotation and scale relative to the
         // manager.
         indicator.transform.SetParent(transform, false);
         indicator.BindToTarget(targetTransform);

         _outOfScreenIndicators.Add(indicator);
         indicator.gameObject.SetActive(_isActive);

         //Destroy indicator on death
         Damageable listenToDamageable = targetTransform.GetComponent<Damageable>();
         if(listenToDamageable != null)
         {
            // The handler captures this indicator and is never removed. DestroyIndicator therefore
            // has to cope with a manager or indicator that is already destroyed, or already
            // removed by DestroyAllIndicators.
            listenToDamageable.Died += (a) => DestroyIndicator(indicator);
         }

         return indicator;
      }

      private void DestroyIndicator(OutOfScreenIndicator indicator)
      {
         // Unity's overloaded null and bool checks detect destroyed objects, which a late Died
         // event can reach.
         if (!this || !gameObject || indicator == null || !indicator || !indicator.gameObject)
         {
            return;
         }

         bool indicatorRemoved = _outOfScreenIndicators.Remove(indicator);

         if (!indicatorRemoved)
         {
            //Already removed
            return;
         }

         Destroy(indicator.gameObject);
      }

      public void SetActive(bool isActive)
      {
         _isActive = isActive;

         foreach (OutOfScreenIndicator screenIndicator in _outOfScreenIndicators)
         {
            screenIndicator.gameObject.SetActive(isActive);
         }
      }

      #region Event Listener

      private void OnRoundOverClient(RoundOverData roundOverData)
      {
         DestroyAllIndicators();
      }

      #endregion Event Listener

      /// <summary>
      /// Iterates backwards so removing entries does not shift the indices still to be visited.
      /// Destroying the object here is what ends an indicator's life on round over.
      /// </summary>
      private void DestroyAllIndicators()
      {
         for (int i = _outOfScreenIndicators.Count - 1; i >= 0; i--)
         {
            OutOfScreenIndicator screenIndicator = _outOfScreenIndicators[i];
            _outOfScreenIndicators.Remove(screenIndicator);
            Destroy(screenIndicator.gameObject);
         }
      }
      
   }
}
