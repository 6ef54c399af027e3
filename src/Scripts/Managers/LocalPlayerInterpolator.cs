/*
 * Smooths the local player's unit on the client by recording its position after each simulation
 * step of the player entity and drawing it between the last two recorded positions. OnPreUpdate
 * moves the transform to an interpolated point. A coroutine puts the transform back on the newest
 * recorded position at the end of every frame, so the next simulation step starts from the
 * simulated position rather than the drawn one. Recording stops when the unit dies or is a mounted
 * type. The component destroys itself once the server starts in a process that is not a client.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Networking.V2;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public class LocalPlayerInterpolator : MonoBehaviour
    {
        private BaseUnit _unit;
        private Transform _unitTransform;
        private CobraPlayerEntity _cobraPlayerEntity;
        /// <summary>
        /// Holds at most two entries, oldest first; interpolation and the end-of-frame reset need
        /// exactly two.
        /// </summary>
        private readonly List<FrameData> _lastTwoFramePositions = new List<FrameData>(2);

        private void Awake()
        {
            WelrenexNetworkManager.Instance.ServerStarted += OnServerStarted;
            PlayerControllerClient.LocalUnitSpawned += PlayerControllerClientOnLocalUnitSpawned;
            PlayerControllerClient.LocalPlayerControllerAssigned += PlayerControllerClientOnLocalPlayerControllerAssigned;
            MonoSingleton<UpdateManager>.instance.OnPreUpdate += OnPreUpdate;
            StartCoroutine(ReturnToPosition());
        }

        private void OnServerStarted()
        {
            // Only a client keeps this component.
            if (WelrenexNetworkManager.IsClient)
            {
                return;
            }

            Destroy(this);
        }

        private IEnumerator ReturnToPosition()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();

                if (_unit == null || _unitTransform == null || _lastTwoFramePositions.Count != 2)
                {
                    continue;
                }

                _unitTransform.position = _lastTwoFramePositions[1].Position;
            }
        }

        private void OnDestroy()
        {
            ClearEventListeners();
        }

        private void ClearEventListeners()
        {
            PlayerControllerClient.LocalUnitSpawned -= PlayerControllerClientOnLocalUnitSpawned;
            PlayerControllerClient.LocalPlayerControllerAssigned -= PlayerControllerClientOnLocalPlayerControllerAssigned;

            // The entity and unit may never have been assigned, so each unsubscribe is guarded;
            // the Died handler is removed only while the unit is still alive.
            if (_cobraPlayerEntity)
            {
                _cobraPlayerEntity.InternalSimulationPerformed -= CobraPlayerEntityOnInternalSimulationPerformed;
            }

            if (_unit && _unit.Damageable && _unit.Damageable.IsAlive)
            {
                _unit.Damageable.Died -= OnLocalUnitDied;
            }
        }

        private void PlayerControllerClientOnLocalPlayerControllerAssigned()
        {
            _cobraPlayerEntity = PlayerControllerClient.Me.OwningProxy.GetComponent<CobraPlayerEntity>();
            _cobraPlayerEntity.InternalSimulationPerformed += CobraPlayerEntityOnInternalSimulationPerformed;
        }

        private void CobraPlayerEntityOnInternalSimulationPerformed(PlayerInputCommand playerInputCommand)
        {
            if (_unit == null || _unitTransform == null)
            {
                return;
            }

            // Dropping the oldest entry before adding keeps the list at two, with index 1 as the
            // newest.
            if (_lastTwoFramePositions.Count == 2)
            {
                _lastTwoFramePositions.RemoveAt(0);
            }

            float time;

            // A first execution is stamped with the current fixed time, while a re-executed
            // command is stamped from its input frame: frame 150 with a 0.02 s fixed step gives
            // 3.0 s.
            if (playerInputCommand.IsFirstExecution)
            {
                time = Time.fixedTime;
            }
            else
            {
                time = playerInputCommand.Input.Frame * Time.fixedDeltaTime;
            }

            _lastTwoFramePositions.Add(new FrameData(_unitTransform.position, time));
        }

        private void PlayerControllerClientOnLocalUnitSpawned()
        {
            _lastTwoFramePositions.Clear();
            _unit = PlayerControllerClient.Me.Unit;

            // Mounted units are not interpolated; the references are cleared so every handler and
            // the coroutine skip them.
            if (_unit.Type.IsMountedUnitType())
            {
                _unit = null;
                _unitTransform = null;
                return;
            }

            _unitTransform = _unit.transform;
            _unit.Damageable.Died += OnLocalUnitDied;
        }

        private void OnLocalUnitDied(Damageable damageable)
        {
            _unit = null;
            _unitTransform = null;
            _lastTwoFramePositions.Clear();
        }

        private void OnPreUpdate()
        {
            if (_unit == null || _unitTransform == null || _lastTwoFramePositions.Count < 2)
            {
                return;
            }

            // Measures how far Time.time is past the newest sample, in sample intervals. With
            // samples at 2.00 s and 2.02 s, Time.time 2.01 gives -0.5 and no move, while 2.03
            // gives 0.5, the midpoint of the two positions. Vector3.Lerp clamps values above 1 to
            // the newest position.
            var lerp = (Time.time - _lastTwoFramePositions[1].Time) / (_lastTwoFramePositions[1].Time - _lastTwoFramePositions[0].Time);

            // Equal sample times divide by zero and give NaN or infinity; those results and
            // non-positive values leave the transform unchanged.
            if (lerp <= 0 || float.IsNaN(lerp) || float.IsInfinity(lerp))
            {
                return;
            }

            _unitTransform.position = Vector3.Lerp(_lastTwoFramePositions[0].Position, _lastTwoFramePositions[1].Position, lerp);
        }

        private struct FrameData
        {
            public readonly Vector3 Position;
            public readonly float Time;

            public FrameData(Vector3 position, float time)
            {
                Position = position;
                Time = time;
            }
        }
    }
}
