using System;
using Assets.Scripts.Types;
using Assets.Scripts.Units.State;
using UnityEngine;

namespace Assets.Scripts.Units.Monster
{
    /// <summary>
    /// Tells when a monster is shocked: while it holds a stun (an electric stun of the army), its abilities are blocked
    /// (BaseAbility) and its model plays the shock animation (BaseMonster). The unit states are kept on the server and
    /// on every client, so each machine raises the change itself.
    /// </summary>
    public class MonsterShock : MonoBehaviour
    {
        private BaseUnit _unit;
        private BaseUnitStatesHandler _statesHandler;

        private bool _isShocked;

        public event Action<bool> ShockStateChanged;

        private void Start()
        {
            _unit = GetComponent<BaseUnit>();
            if (_unit == null || _unit.StatesHandler == null)
            {
                Debug.LogWarning("MonsterShock expects to sit on an initialized unit.", gameObject);
                return;
            }

            _statesHandler = _unit.StatesHandler;
            _statesHandler.UnitStateChanged += OnUnitStateChanged;
        }

        private void OnDestroy()
        {
            if (_statesHandler != null)
            {
                _statesHandler.UnitStateChanged -= OnUnitStateChanged;
            }
        }

        private void OnUnitStateChanged(bool didAdd, UnitState state)
        {
            if (state.Type != UnitStateType.Stunned)
            {
                return;
            }

            var isShocked = _statesHandler.GetActiveUnitStatesCount(UnitStateType.Stunned) > 0;
            if (isShocked == _isShocked)
            {
                return;
            }

            _isShocked = isShocked;
            if (ShockStateChanged != null)
            {
                ShockStateChanged(isShocked);
            }
        }
    }
}
