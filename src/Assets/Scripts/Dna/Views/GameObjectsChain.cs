using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cobra.Scripts.Dna.Views
{
    // Builds a chain of copies of one element under this object, once, on Start.
    public class GameObjectsChain : MonoBehaviour
    {
        [SerializeField]
        private GameObject _elementPrefab;

        [SerializeField]
        [Tooltip("How many elements the chain holds")]
        private int _length;

        private readonly List<GameObject> _elements = new List<GameObject>();

        public event Action Created;

        public bool IsChainCreated { get; private set; }

        public IList<GameObject> Elements { get { return _elements; } }

        private void Start()
        {
            if (IsChainCreated)
            {
                return;
            }

            for (int i = 0; i < _length; i++)
            {
                GameObject element = Instantiate(_elementPrefab);
                element.transform.SetParent(transform, false);
                _elements.Add(element);
            }

            IsChainCreated = true;
            Created.SafeInvoke();
        }
    }
}
