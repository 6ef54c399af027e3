/*
 * Keeps a static list of barriers ordered by Index, in which the lowest Index is the current one.
 * Setup adds a barrier and re-sorts. RemoveCurrentBarrier hides the current barrier's blocker,
 * containers and sirens and plays its destruction effect. It then drops that barrier from the list
 * and re-sorts, so the next lowest Index takes over.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.LevelDesign.Interfaces;
using MideRel.Extensions;
using UnityEngine;

namespace Assets.Scripts.World
{
    public class ObjectiveBarrier : MonoBehaviour, IIndexedObject
    {
        private static List<ObjectiveBarrier> _objectiveBarriers = new List<ObjectiveBarrier>();
        /// <summary>
        /// Null whenever the list is empty or before any barrier is set up.
        /// </summary>
        private static ObjectiveBarrier _currentObjectBarrier;

        [SerializeField]
        private GameObject _monsterBlocker;

        [SerializeField]
        private GameObject _barrierContainer;

        [SerializeField]
        private GameObject _barrierSirensContainer;

        [SerializeField]
        private ParticleSystem _barrierDestructionEffect;

        public ushort Index { get; private set; }

        public void Setup(ushort index)
        {
            this.Index = index;

            _objectiveBarriers.Add(this);

            SortBarriers();
        }

        public static void RemoveCurrentBarrier()
        {
            if (_currentObjectBarrier == null)
            {
                return;
            }

            _currentObjectBarrier.RemoveBarrier();

            _objectiveBarriers.Remove(_currentObjectBarrier);

            // Example: barriers with Index 3, 1 and 2 make 1 current. Removing it makes 2 current,
            // and removing the last one leaves none.
            SortBarriers();
        }

        private static void SortBarriers()
        {
            if (_objectiveBarriers.IsNullOrEmpty())
            {
                _currentObjectBarrier = null;
                return;
            }

            // OrderBy is stable, so barriers that share an Index keep their registration order.
            _objectiveBarriers = _objectiveBarriers.OrderBy(objectiveBarrier => objectiveBarrier.Index).ToList();

            _currentObjectBarrier = _objectiveBarriers[0];
        }

        private void RemoveBarrier()
        {
            _monsterBlocker.SetActive(false);
            _barrierContainer.SetActive(false);
            _barrierSirensContainer.SetActive(false);

            _barrierDestructionEffect.Play();
        }

        private void OnDestroy()
        {
            // Keeps the static list from holding destroyed barriers.
            _objectiveBarriers.Remove(this);
        }
    }
}
