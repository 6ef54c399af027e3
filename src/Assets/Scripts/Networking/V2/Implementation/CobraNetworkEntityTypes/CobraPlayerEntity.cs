/*
 * Runs client-side prediction and server reconciliation for the player's unit. Its overrides read
 * input, hand commands to the unit, record a snapshot (velocity, position, rotation, client-side
 * temporal modifiers, up to three ability cooldowns and capacities) and restore such a snapshot.
 * When a new server state reaches a client, the next Update compares it with the prediction for
 * the same frame. If position, cooldowns, capacities or modifiers differ beyond their thresholds,
 * the unit is reset to the server state and all pending predicted commands are replayed. The
 * result is then kept or smoothed from the position shown before the rewind.
 */
namespace Assets.Scripts.Networking.V2
{
    using System;
    using System.Linq;
    using Abilities;
    using Assets.Scripts.Networking.V2.Player;
    using Assets.Scripts.Player.Controller;
    using Assets.Scripts.StateMachine;
    using Assets.Scripts.Types;
    using Assets.Scripts.Units;
    using Assets.Scripts.Utils;
    using UnityEngine;
    using UnityEngine.Networking;

    // Logic for simulating player movement
    // and performing Lag Compensation based on input messages.
    public class CobraPlayerEntity : CobraNetworkEntity<PlayerInputCommandInput, PlayerInputCommandState, PlayerInputCommand>
    {
        /// <summary>
        /// Set in Awake from the PlayerProxy on the same GameObject. Unit lookups go through its
        /// ClientController, and server-side input logging goes through its ServerController.
        /// </summary>
        private PlayerProxy _playerProxy;

        /// <summary>
        /// Server to predicted position delta magnitude to commence rewind-replay for
        /// </summary>
        [SerializeField, Tooltip("Server to predicted position delta magnitude to commence rewind-replay for")]
        private float _rewindDeltaTreshold = .01f;

        /// <summary>
        /// The percentage to smooth out position changes if rewind replay was activated and deemed a smooth is necassary
        /// </summary>
        [SerializeField, Tooltip("The percentage to smooth out position changes if rewind replay was activated and deemed a smooth is necassary"), Range(.01f,.9f)]
        private float _selfPositionSmoothPercent = .3f;

        /// <summary>
        /// Rewind replay to predicted position delta magnitude to commence a smooth
        /// </summary>
        [SerializeField, Tooltip("Rewind replay to predicted position delta magnitude to commence a smooth")]
        private float _smoothTreshold = .01f;

        /// <summary>
        /// Rewind replay to predicted position delta magnitude to commence a snap
        /// </summary>
        [SerializeField, Tooltip("Rewind replay to predicted position delta magnitude to commence a snap")]
        private float _snapTreshold = 1f;

        /// <summary>
        /// Amount of consecutive frames where smoothing was applied before forcing a snap (0 = disabled)
        /// </summary>
        [SerializeField, Tooltip("Amount of consecutive frames where smoothing was applied before forcing a snap (0 = disabled)"), Range(0,100)]
        private int _consecutiveSmoothFramesToSnap = 10;

        /// <summary>
        /// Counts rewind-replays in a row that ended in smoothing. It is reset to 0 when no rewind
        /// triggers, when the delta snaps or is below the smoothing threshold, and when the count
        /// reaches _consecutiveSmoothFramesToSnap.
        /// </summary>
        private int _consecutiveSmoothFrames;

        /// <summary>
        /// Threshold in which to rewind replay for offsets in predicted and actual ability cooldown times (1 = disabled)
        /// </summary>
        [SerializeField, Tooltip("Threshold in which to rewind replay for offsets in predicted and actual ability cooldown times (1 = disabled)"), Range(0.01f,1)]
        private float _cooldownOffsetTresholdToRewind = .02f;

        /// <summary>
        /// Threshold in which to rewind replay for offsets in predicted and actual ability capacities (1 = disabled)
        /// </summary>
        [SerializeField, Tooltip("Threshold in which to rewind replay for offsets in predicted and actual ability capacities (1 = disabled)"), Range(0.01f, 1)]
        private float _capacityOffsetTresholdToRewind = .02f;

        /// <summary>
        /// Scratch state reused by every rewind. It receives the unit's predicted state just before
        /// the reset to the server state, so the replayed result can be compared with it
        /// afterwards.
        /// </summary>
        private readonly PlayerInputCommandState _clientState = new PlayerInputCommandState();
        /// <summary>
        /// Set on clients when a server state arrives and consumed by the next Update, so several
        /// server states in one frame cause at most one rewind check.
        /// </summary>
        private bool _shouldTryRewindReplay;

        /// <summary>
        /// Raised after each command the unit actually handles, including commands re-executed
        /// during a replay.
        /// </summary>
        public event Action<PlayerInputCommand> InternalSimulationPerformed;

        /// <summary>
        /// Null while the proxy or its client controller is missing. Several methods below check
        /// this and return early, so the entity tolerates a unit that does not exist yet.
        /// </summary>
        private BaseUnit Unit
        {
            get
            {
                if (_playerProxy == null ||
                    _playerProxy.ClientController == null)
                {
                    return null;
                }
                return _playerProxy.ClientController.Unit;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            _playerProxy = GetComponent<PlayerProxy>();
        }

        /// <summary>
        /// After the base handling, records a bad-input event on this player's server controller.
        /// </summary>
        protected override void HandleInputException(Exception inputException)
        {
            base.HandleInputException(inputException);
            _playerProxy.ServerController.LogInputEvent(InputEventType.BadInputReceived );
        }

        protected override void PostprocessIncomingClientInputOnServer(PlayerInputCommandInput input)
        {
            base.PostprocessIncomingClientInputOnServer(input);
            _playerProxy.ServerController.LogInputEvent(input.DoesContainData ?InputEventType.NoneIdleInputReceived : InputEventType.GeneralInputReceived);
        }

        /// <summary>
        /// Returns null, meaning no input this frame, while the game is not running or the unit is
        /// missing or dead. A forced movement angle on the client controller replaces whatever
        /// angle the player supplied.
        /// </summary>
        protected override PlayerInputCommandInput GetClientInput()
        {
            if (CobraStateMachine.Instance == null ||
                !CobraStateMachine.Instance.GameState.IsRunningState() ||
                Unit == null ||
                !Unit.Damageable.IsAlive)
            {
                return null;
            }
            var input = _playerProxy.ClientController.BasePlayerInputController.GetInput();
            var forcedMovementAngle = _playerProxy.ClientController.ForcedMovementAngle;
            if (forcedMovementAngle != null)
            {
                input.MovementAngle = forcedMovementAngle.Value;
            }
            return input;
        }

        /// <summary>
        /// Restores a snapshot written by WriteCurrentEntityState. Position is stored as a 2D
        /// vector and converted back, and only the y Euler angle is restored. A null modifier array
        /// clears the unit's modifiers; otherwise the list is replaced by a copy of the array.
        /// </summary>
        protected override void ResetToCommandState(PlayerInputCommandState resultStateToResetTo)
        {
            if (Unit == null)
            {
                return;
            }
            Unit.MovementController.SetForcedVelocity(resultStateToResetTo.Velocity);
            Unit.transform.position = resultStateToResetTo.Position.AsVector3();
            var localEulerAngles = Unit.transform.localEulerAngles;
            localEulerAngles.y = resultStateToResetTo.Rotation;
            Unit.transform.localEulerAngles = localEulerAngles;

            if (resultStateToResetTo.TemporalStatModifiers == null)
            {
                Unit.TemporalStatModifiers.TemporalStatModifiers.Clear();
            }
            else
            {
                Unit.TemporalStatModifiers.TemporalStatModifiers = new System.Collections.Generic.List<UnitTemporalStatModifier>(resultStateToResetTo.TemporalStatModifiers);
            }

            // Abilities are restored by index for at most three slots. The loop stops at the first
            // slot beyond the registered count, or at once when abilities are not synced. A null
            // cooldown array means zero cooldown, and a null capacity array or a positive-infinity
            // entry means the ability's maximum capacity.
            for (int i = 0; i < 3; i++)
            {
                if (!Unit.Abilities.AreAbilitiesSynced() || Unit.Abilities.RegisteredAbilitiesCount <= i)
                {
                    break;
                }
                var ability = Unit.Abilities.GetAbilityByIndex(i);
                ability.Cooldown.CurrentCooldown = resultStateToResetTo.AbilityCooldowns != null ? resultStateToResetTo.AbilityCooldowns[i] : 0;
                ability.CurrentCapacity = resultStateToResetTo.AbilityCapacities != null && resultStateToResetTo.AbilityCapacities[i] != Single.PositiveInfinity ? resultStateToResetTo.AbilityCapacities[i] : ability.MaximumCapacity;
            }
        }

        /// <summary>
        /// Skips the command while the game is not running, while the unit is missing or dead, or,
        /// on the server, while input is disabled for this player. Skipped commands do not raise
        /// InternalSimulationPerformed.
        /// </summary>
        protected override void ExecuteCommand(PlayerInputCommand command)
        {
            if (!CobraStateMachine.Instance.GameState.IsRunningState() ||
                Unit == null ||
                !Unit.Damageable.IsAlive ||
                isServer &&
                _playerProxy.ServerController.InputDisableTime > 0)
            {
                return;
            }
            Unit.HandleInput(command.Input, command.IsFirstExecution);
            InternalSimulationPerformed.SafeInvoke(command, true);
        }

        /// <summary>
        /// Leaves the target state untouched when there is no unit.
        /// </summary>
        protected override void WriteCurrentEntityState(PlayerInputCommandState stateToWriteTo)
        {
            if (Unit == null)
            {
                return;
            }
            // Store current state
            stateToWriteTo.Velocity = Unit.MovementController.Velocity;
            stateToWriteTo.Position = Unit.transform.position.ToVector2();
            stateToWriteTo.Rotation = Unit.transform.localEulerAngles.y;
            
            // We store only the client side temporal stat modifiers, because the server will take care of the other ones.
            if (Unit.TemporalStatModifiers.TemporalStatModifiers.Count > 0)
            {
                stateToWriteTo.TemporalStatModifiers = Unit.TemporalStatModifiers.TemporalStatModifiers.Where(modifier => !modifier.StatModifierType.IsServerSideTemporalStatModifier()).ToArray();
            }
            else
            {
                stateToWriteTo.TemporalStatModifiers = null;
            }

            // The arrays are assigned only when at least one ability has a cooldown above 0 or a
            // capacity below its maximum; otherwise the fields keep whatever the passed state
            // held. Slots past the registered abilities stay 0. Example: cooldowns 0, 1.5, 0 give
            // AbilityCooldowns [0, 1.5, 0], while all-zero cooldowns leave the field unassigned.
            bool hasSomeCooldown = false;
            bool hasSomeMissingCapacity = false;
            var abilityCooldowns = new float[3];
            var abilityCapacities = new float[3];
            for (int i = 0; i < 3; i++)
            {
                if (!Unit.Abilities.AreAbilitiesSynced() || Unit.Abilities.RegisteredAbilitiesCount <= i)
                {
                    break;
                }
                var ability = Unit.Abilities.GetAbilityByIndex(i);
                abilityCapacities[i] = ability.CurrentCapacity;
                abilityCooldowns[i] = ability.Cooldown.CurrentCooldown;
                hasSomeCooldown = hasSomeCooldown || abilityCooldowns[i] > 0;
                hasSomeMissingCapacity = hasSomeMissingCapacity || abilityCapacities[i] < ability.MaximumCapacity;
            }
            if (hasSomeCooldown)
            {
                stateToWriteTo.AbilityCooldowns = abilityCooldowns;
            }
            if (hasSomeMissingCapacity)
            {
                stateToWriteTo.AbilityCapacities = abilityCapacities;
            }
        }

        protected override GameNetworkMessageType HandledCommandType
        {
            get { return GameNetworkMessageType.PlayerInput; }
        }

        /// <summary>
        /// Skips pushing state to the controller until the unit exists.
        /// </summary>
        protected override void SendStateToController()
        {
            if (Unit == null)
            {
                return;
            }
            base.SendStateToController();
        }

        /// <summary>
        /// The server returns without flagging; only clients compare incoming server states with
        /// their predictions.
        /// </summary>
        protected override void OnLatestServerStateChanged(PlayerInputCommand latestServerState)
        {
            base.OnLatestServerStateChanged(latestServerState);
            if (isServer)
            {
                return;
            }
            _shouldTryRewindReplay = true;
        }

        /// <summary>
        /// The flag is cleared before TryRewindReplay, so the check runs once per batch of received
        /// states even when it returns early.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (!_shouldTryRewindReplay)
            {
                return;
            }
            _shouldTryRewindReplay = false;
            TryRewindReplay();
        }

        /// <summary>
        /// Drops all subscribers so no handler stays attached to the destroyed entity.
        /// </summary>
        private void OnDestroy()
        {
            InternalSimulationPerformed = null;
        }

        protected Transform PredictedTransform
        {
            get
            {
                if (Unit == null)
                {
                    return null;
                }
                return Unit.transform;
            }
        }
        protected CharacterController PredictedCharacterController
        {
            get
            {
                return Unit.MovementController.CharacterController;
            }
        }

        /// <summary>
        /// Runs only for a living, predicting unit while the game is running. The order matters:
        /// the current prediction is saved into _clientState, then the server state is applied,
        /// then the pending commands are replayed on top of it. Only then is the replayed position
        /// compared with the saved one.
        /// </summary>
        private void TryRewindReplay()
        {
            if (!CobraStateMachine.Instance.GameState.IsRunningState() ||
                PredictedTransform == null ||
                !Unit.NetworkController.ShouldPlayerPredict ||
                !Unit.Damageable.IsAlive)
            {
                return;
            }
            //Get rid of frames where we already received their results from the server
            var clientSnaphsotToCompare = ClearOldClientSnapshots();
            // Nothing to compare or replay when no confirmed prediction was found, or when no
            // command is pending after the server frame.
            if (PredictedCommands.Count == 0 || clientSnaphsotToCompare == null)
            {
                return;
            }
            if (!ShouldRewindReplayTrigger(clientSnaphsotToCompare))
            {
                // A matching prediction ends any smoothing streak.
                _consecutiveSmoothFrames = 0;
                return;
            }

            WriteCurrentEntityState(_clientState);
            ResetToCommandState(LatestServerState.State);
            TickUnitForAllSnapshots();
            HandleRewindReplayResult();
        }

        /// <summary>
        /// Dequeues every predicted command whose frame is at or before the server's frame and
        /// returns the last one dequeued, or null when none qualify. Example: queue frames 8, 9,
        /// 10, 11 with server frame 10 dequeues 8, 9 and 10, returns frame 10 and leaves 11 pending
        /// for replay.
        /// </summary>
        private PlayerInputCommand ClearOldClientSnapshots()
        {
            PlayerInputCommand result = null;
            while (PredictedCommands.Count > 0 && PredictedCommands.Peek().Input.Frame <= LatestServerState.State.Frame)
            {
                result = PredictedCommands.Dequeue();
            }
            return result;
        }

        /// <summary>
        /// On entry the transform holds the replayed position and _clientState holds the position
        /// shown before the rewind. After _consecutiveSmoothFramesToSnap smoothed frames in a row,
        /// the replayed position is kept outright, with burrow handling skipped. A delta above
        /// _snapTreshold also keeps it, and a delta at or below _smoothTreshold keeps it too.
        /// </summary>
        protected virtual void HandleRewindReplayResult()
        {
            if (_consecutiveSmoothFramesToSnap > 0 && _consecutiveSmoothFrames >= _consecutiveSmoothFramesToSnap)
            {
                _consecutiveSmoothFrames = 0;
                return;
            }
            HandleBurrowDiscrepencies();
            var currentPredictedPosition = _clientState.Position.AsVector3();
            var wantedPosition = PredictedTransform.position;
            var deltaMagnitude = (wantedPosition - currentPredictedPosition).magnitude;

            if (deltaMagnitude > _snapTreshold)
            {
                //snap
                _consecutiveSmoothFrames = 0;
                return;
            }

            // Example: old (0,0,0), replayed (0.1,0,0) and default thresholds 0.01 and 1 give a
            // delta of 0.1. With the default 0.3 the unit is placed at (0.03,0,0), and its
            // rotation is blended by the same fraction.
            if (deltaMagnitude > _smoothTreshold)
            {
                //smooth
                var smoothenedPosition = Vector3.Lerp(currentPredictedPosition, wantedPosition, _selfPositionSmoothPercent);
                if (!IsValidCharacterControllerPosition(smoothenedPosition))
                {
                    //user reverted position is in a colliding position. snap to predicted position.

                    PredictedTransform.position = wantedPosition;
                    _consecutiveSmoothFrames = 0;
                    return;
                }
                _consecutiveSmoothFrames++;
                PredictedTransform.position = smoothenedPosition;
                var wantedRotation = PredictedTransform.localEulerAngles;
                wantedRotation.y = Mathf.LerpAngle(_clientState.Rotation, wantedRotation.y, _selfPositionSmoothPercent);
                PredictedTransform.localEulerAngles = wantedRotation;
                return;
            }

            _consecutiveSmoothFrames = 0;
        }

        /// <summary>
        /// Compares the burrow modifier value saved before the rewind with the value after the
        /// replay. When they differ, the burrow ability is entered if the replayed value is above 0
        /// and exited otherwise. A unit without MonsterBurrowAbility throws here.
        /// </summary>
        private void HandleBurrowDiscrepencies()
        {
            var servedBurrowState = _clientState.GetTemporalStatModifierValue(TemporalStatModifierType.Burrow);
            var predictedBurrowState = Unit.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Burrow);

            if (predictedBurrowState == servedBurrowState)
            {
                return;
            }
            var burrowAbility = Unit.Abilities.GetAbility<MonsterBurrowAbility>(false);
            if (burrowAbility == null)
            {
                throw new Exception("Expected to find burrow ability due to burrow rewind replay discrepency. no such skill");
            }

            if (predictedBurrowState > 0)
            {
                burrowAbility.FirstExecutionSharedActivationLogic();
            }
            else
            {
                burrowAbility.ExitBurrowClient(false);
            }
        }

        private void ResetToClientState()
        {
            ResetToCommandState(_clientState);
        }

        /// <summary>
        /// A position is valid when there is no enabled character controller. Otherwise it is valid
        /// only if a sphere of the controller's radius, centred one radius above the position,
        /// touches no collider on the masked layers.
        /// </summary>
        private bool IsValidCharacterControllerPosition(Vector3 position)
        {
            return PredictedCharacterController == null ||
                   !PredictedCharacterController.enabled ||
                   !Physics.CheckSphere(position + Vector3.up * PredictedCharacterController.radius, PredictedCharacterController.radius, 573050880);
        }

        /// <summary>
        /// Replays pending commands in queue order and overwrites each command's stored state with
        /// the re-simulated one. Later comparisons against the next server state therefore use the
        /// corrected predictions.
        /// </summary>
        private void TickUnitForAllSnapshots()
        {
            foreach (var predictedCommand in PredictedCommands)
            {
                ExecuteCommand(predictedCommand);
                WriteCurrentEntityState(predictedCommand.State);
            }
        }

        /// <summary>
        /// Returns false with a warning when the last confirmed prediction is for a different frame
        /// than the server state, such as a last prediction for frame 9 against server frame 10.
        /// Otherwise any cooldown, capacity or modifier mismatch triggers a rewind, and position is
        /// checked last.
        /// </summary>
        protected virtual bool ShouldRewindReplayTrigger(PlayerInputCommand clientSnapshotToCompare)
        {
            if (clientSnapshotToCompare.Input.Frame != LatestServerState.State.Frame)
            {
                Debug.LogWarning("Tried comparing two different frames!");
                return false;
            }
            if (CheckForCooldownDifferences(clientSnapshotToCompare) || CheckForCapacityDifferences(clientSnapshotToCompare))
            {
                return true;
            }
            if (CheckForTemporalStatModifierDifference(clientSnapshotToCompare))
            {
                return true;
            }
            // Example: server (1,0) against predicted (1.005,0) gives 0.005, below the default
            // 0.01, so no rewind.
            return (LatestServerState.State.Position - clientSnapshotToCompare.State.Position).magnitude >= _rewindDeltaTreshold;
        }

        /// <summary>
        /// Both sides count as empty when the client sent no array and the server sent none or only
        /// zeros; a mismatch in emptiness triggers. Otherwise each slot is compared as a ratio:
        /// client 0.98 against server 1.0 gives 1 - 0.98 = 0.02, which does not exceed the default
        /// 0.02 threshold.
        /// </summary>
        private bool CheckForCooldownDifferences(PlayerInputCommand clientSnapshotToCompare)
        {
            var clientProvidedNoCooldowns = clientSnapshotToCompare.State.AbilityCooldowns == null;
            var serverProvidedNoCooldowns = LatestServerState.State.AbilityCooldowns == null || LatestServerState.State.AbilityCooldowns.Sum() == 0;

            if (clientProvidedNoCooldowns)
            {
                if (serverProvidedNoCooldowns)
                {
                    return false;
                }
            }
            if (clientProvidedNoCooldowns != serverProvidedNoCooldowns)
            {
                return true;
            }

            for (int i = 0; i < clientSnapshotToCompare.State.AbilityCooldowns.Length; i++)
            {
                var ratioDelta = 1 - clientSnapshotToCompare.State.AbilityCooldowns[i] / LatestServerState.State.AbilityCooldowns[i];
                if (Mathf.Abs(ratioDelta) > _cooldownOffsetTresholdToRewind)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mirrors the cooldown check, except that the server side counts as empty when its array
        /// is null or all its entries are positive infinity. A server slot of positive infinity
        /// triggers whenever the client's slot is above 0. Other slots use the same 1 -
        /// client/server ratio against _capacityOffsetTresholdToRewind.
        /// </summary>
        private bool CheckForCapacityDifferences(PlayerInputCommand clientSnapshotToCompare)
        {
            var clientProvidedNoCapacities = clientSnapshotToCompare.State.AbilityCapacities == null;
            var serverProvidedNoMissingCapacity = LatestServerState.State.AbilityCapacities == null || !LatestServerState.State.AbilityCapacities.Any(f => f < float.PositiveInfinity);

            if (clientProvidedNoCapacities)
            {
                if (serverProvidedNoMissingCapacity)
                {
                    return false;
                }
            }
            if (clientProvidedNoCapacities != serverProvidedNoMissingCapacity)
            {
                return true;
            }
            for (int i = 0; i < clientSnapshotToCompare.State.AbilityCapacities.Length; i++)
            {
                if (LatestServerState.State.AbilityCapacities[i] == float.PositiveInfinity)
                {
                    if (clientSnapshotToCompare.State.AbilityCapacities[i] > 0f)
                    {
                        return true;
                    }
                    continue;
                }
                var ratioDelta = 1 - clientSnapshotToCompare.State.AbilityCapacities[i] / LatestServerState.State.AbilityCapacities[i];
                if (Mathf.Abs(ratioDelta) > _capacityOffsetTresholdToRewind)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Null and empty arrays both count as length 0, and a length mismatch triggers. Each
        /// client modifier must equal some server modifier, but matching is not one-to-one: client
        /// [A, A] against server [A, B] reports no difference.
        /// </summary>
        private bool CheckForTemporalStatModifierDifference(PlayerInputCommand clientSnapshotToCompare)
        {
            var clientModifiers = clientSnapshotToCompare.State.TemporalStatModifiers;
       
            var serverModifiers = LatestServerState.State.TemporalStatModifiers;

            if((clientModifiers != null ? clientModifiers.Length : 0) != (serverModifiers != null ? serverModifiers.Length : 0))
            {
                return true;
            }
            if(clientModifiers == null || serverModifiers == null)
            {
                return false;
            }

            for (int i = 0; i < clientModifiers.Length; i++)
            {
                var statModifier = clientModifiers[i];

                if(!serverModifiers.Any(modifier => statModifier.Equals(modifier)))
                {
                    return true;
                }
            }
            
            return false;
        }
    }
}
