/*
 * Wraps a sibling GameObjectsChain component and re-raises its one-time creation as
 * ElementsChainCreated. It also turns PlayAnimation calls into the AnimationRequested event,
 * carrying the number of pairs to color. The controller this view creates is a DnaChainController
 * bound to it.
 */
using System;
using Cobra.Scripts.Dna.Mediators;
using Types;
using UnityEngine;

namespace Cobra.Scripts.Dna.Views
{
    [RequireComponent(typeof(GameObjectsChain))]
    public class DnaChainView : BaseView
    {
        private GameObjectsChain _goChain;
        
        public event Action ElementsChainCreated;
        public event Action<int> AnimationRequested;
        
        public bool IsChainCreated { get { return _goChain.IsChainCreated; } }
        public GameObjectsChain Chain { get { return _goChain; } }
        
        protected override void InitializeView()
        {
            _goChain = GetComponent<GameObjectsChain>();
            // Removing the handler before adding it keeps the handler attached once if
            // InitializeView runs more than once.
            _goChain.Created -= OnChainCreated;
            _goChain.Created += OnChainCreated;
            base.InitializeView();
        }

        protected override BaseController InitializeController() {
            return new DnaChainController(this);
        }

        public void PlayAnimation(int numberOfPairsToColor)
        {
            AnimationRequested.SafeInvoke(numberOfPairsToColor);
        }

        private void OnChainCreated()
        {
            // The handler detaches itself, so ElementsChainCreated fires at most once per
            // subscription.
            _goChain.Created -= OnChainCreated;
            ElementsChainCreated.SafeInvoke();
        }
    }
}
