/*
 * Marks a point in the level that raises ObjectivePointReached when a tracked unit enters its
 * trigger or moves past it along x. SetObjectivePoint turns the object on or off and picks the
 * tracked unit, which defaults to the local player's unit. Setup starts the point inactive and
 * registers it with ObjectivePointsManager. After firing, the listeners are cleared and the object
 * deactivates.
 */
using System;
using Assets.Scripts.Game.Objectives;
using Assets.Scripts.LevelDesign.Interfaces;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.World
{
    public class ObjectivePoint : MonoBehaviour, IIndexedObject
    {
        public event Action<ObjectivePoint> ObjectivePointReached;

        [Tooltip("The visual container for the objective point")]
        [SerializeField]
        private GameObject _visualContainer;

        public ushort Index { get; private set; }

        public bool IsVisualConatinerActive
        {
            get { return _visualContainer.activeSelf; }
        }

        private BaseUnit _targetUnit;

        private void OnDestroy()
        {
            ObjectivePointReached = null;
        }

        private void OnTriggerEnter(Collider collider)
        {
            BaseUnit baseUnit = collider.GetComponent<BaseUnit>();

            if (baseUnit == null)
            {
                return;
            }

            // With a target set, only that unit counts. Without one, only a unit the local player
            // owns does.
            if (_targetUnit != null && _targetUnit != baseUnit)
            {
                return;
            }

            if (_targetUnit == null && !baseUnit.IsMine)
            {
                return;
            }

            OnObjectivePointReached();
        }

        private void Update()
        {
            if (_targetUnit == null)
            {
                return;
            }

            // Checked every frame, so the point also fires when the target ends up beyond it
            // without a trigger entry.
            if (!DidUnitPassObjectivePoint(_targetUnit.transform.position, _targetUnit.Type.IsArmyUnitType()))
            {
                return;
            }

            OnObjectivePointReached();
        }

        private bool DidUnitPassObjectivePoint(Vector3 unitPosition, bool isArmy)
        {
            // Army units pass toward lower x and the rest toward higher x. With the point at x =
            // 50, an army unit at 49 or a non-army unit at 51 has passed.
            return isArmy ? unitPosition.x < transform.position.x : unitPosition.x > transform.position.x;
        }

        private void OnObjectivePointReached()
        {

            ObjectivePointReached.SafeInvoke(this);
            // Listeners are cleared after one call, so each subscription fires at most once.
            ObjectivePointReached = null;

            SetObjectivePoint(false);
        }

        public void Setup(ushort index)
        {
            this.Index = index;

            SetObjectivePoint(false);
            ObjectivePointsManager.instance.RegisterPoint(this);
        }

        public void SetObjectivePoint(bool isActive, BaseUnit newTarget = null, bool showVisuals = true)
        {
            // Deactivating the GameObject also stops Update and trigger callbacks until it is
            // activated again.
            gameObject.SetActive(isActive);
            _visualContainer.SetActive(isActive && showVisuals);

            // An explicit target wins. Otherwise the local player's unit is used, or null if there
            // is none yet.
            _targetUnit = newTarget != null
                ? newTarget
                : PlayerControllerClient.Me != null
                    && PlayerControllerClient.Me.Unit != null
                        ? PlayerControllerClient.Me.Unit
                        : null;
        }
    }
}
