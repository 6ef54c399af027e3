/*
 * Marks the spawn centre for the Engineer unit type. Setup stores the map data, subscribes to the
 * spawn manager's UnitSpawnRemoved event and to the static GameStateChanged event, and then calls
 * Show. Each Show asks the manager for the current centre. If there is none, Show destroys the
 * indicator through Cleanup; otherwise it places and fades in the marker. Every spawn removal
 * therefore either moves the marker or ends it.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;

namespace Assets.Scripts.UI.MiniMap {
    public class MiniMapSpawnAreaIndicator : MiniMapBaseIndicator {
        public void Setup(Vector2 miniMapSize, Rect activeSegmentRect) {
            this.MiniMapSize = miniMapSize;
            this.ActiveSegmentRect = activeSegmentRect;

            this.SubscribeUnitSpawnRemoved();

            this.Show();
        }

        /// <summary>
        /// Removing a handler before adding it keeps a repeated Setup from registering twice,
        /// because removing an absent handler has no effect.
        /// </summary>
        private void SubscribeUnitSpawnRemoved() {
            BaseUnitSpawnManager.instance.UnitSpawnRemoved -= this.OnUnitSpawnRemoved;
            BaseUnitSpawnManager.instance.UnitSpawnRemoved += this.OnUnitSpawnRemoved;

            CobraStateMachine.GameStateChanged -= this.OnGameStateChanged;
            CobraStateMachine.GameStateChanged += this.OnGameStateChanged;
        }

        /// <summary>
        /// Any state other than Running drops only the spawn-removed subscription. The state
        /// handler stays registered, and a later return to Running does not subscribe again.
        /// </summary>
        private void OnGameStateChanged(GameStateType gameStateType) {
            if (gameStateType == GameStateType.Running) {
                return;
            }
            
            BaseUnitSpawnManager.instance.UnitSpawnRemoved -= this.OnUnitSpawnRemoved;
        }

        private void OnUnitSpawnRemoved() {
            this.Show();
        }

        protected override void Cleanup() {
            this.ClearEventListeners();
            
            this.OnDestroyed();
            
            Destroy(this.gameObject);
        }

        public override void Hide(System.Action callback = null, float targetAlpha = 0f) {
            this.StopAllCoroutines();
            this.StartCoroutine(this.FadeOut(callback, targetAlpha));
        }

        protected override void ClearEventListeners() {
            // The guard covers a spawn manager instance that is already null.
            if (BaseUnitSpawnManager.instance != null) {
                BaseUnitSpawnManager.instance.UnitSpawnRemoved -= this.OnUnitSpawnRemoved;
            }
            
            CobraStateMachine.GameStateChanged -= this.OnGameStateChanged;
        }

        public override void Show(System.Action callback = null) {
            var positionResult = BaseUnitSpawnManager.instance.TryGetSpawnCenterPosition(UnitType.Engineer);

            // A missing centre ends the indicator. Unity destroys objects after the current frame,
            // so Show returns at once instead of touching the object.
            if (positionResult == null) {
                this.Cleanup();
                
                return;
            }

            this.PositionIndicator(this.ConvertWorldPositionToMiniMapPosition((Vector3)positionResult));
            
            this.gameObject.SetActive(true);
            // This cancels any running fade, such as an unfinished Hide, before the new fade-in
            // starts.
            this.StopAllCoroutines();
            this.StartCoroutine(this.FadeIn());
        }
    }
}
