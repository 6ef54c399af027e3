/*
 * Gives an air unit a visualizer object, created as a child of the unit on request, which takes
 * the place of the model's blob shadow and is removed when the unit dies.
 * InstantiateAirUnitPositionVisualizer creates it at most once and subscribes to the Damageable's
 * Died event; the handler then unsubscribes and destroys the instance.
 */
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Units
{
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    public abstract class AirUnit : BaseUnit
    {
        #region Inspector Fields

        [Tooltip("The container for the air unit cylinder visualization")]
        [SerializeField]
        private GameObject _airUnitPositionVisualizerGameObject;

        #endregion

        #region Private Members

        private GameObject _airUnitPositionVisualizerInstance;

        #endregion

        #region Public Functions

        public void InstantiateAirUnitPositionVisualizer()
        {
            // Repeat calls return here, so neither a second visualizer nor a second Died
            // subscription is created.
            if (_airUnitPositionVisualizerInstance != null)
            {
                return;
            }

            if (_airUnitPositionVisualizerGameObject == null)
            {
                Debug.LogErrorFormat("Air unit prefab position visualizer field not assigned on unit {0}", Type);
                return;
            }

            _airUnitPositionVisualizerInstance = Instantiate(_airUnitPositionVisualizerGameObject, transform);

            if (Damageable != null)
            {
                Damageable.Died += OnDamageableDied;
            }

            // If any link in this chain is missing, the blob shadow stays in place but the
            // visualizer is kept.
            if (VisualController == null || VisualController.BaseUnitModel == null || VisualController.BaseUnitModel.BlobShadow == null)
            {
                return;
            }

            //destroy the model's blob shadow.
            Destroy(VisualController.BaseUnitModel.BlobShadow.gameObject);
        }

        #endregion

        #region Event Handling

        private void OnDamageableDied(Damageable damageable)
        {
            if (Damageable != null)
            {
                Damageable.Died -= OnDamageableDied;
            }
                
            // Only the created visualizer instance is destroyed, not the unit.
            Destroy(_airUnitPositionVisualizerInstance);
        }

        #endregion
    }
}
