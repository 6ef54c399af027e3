/*
 * Tracks the units that can be spectated and moves the camera between them. Units are added to and
 * removed from a static list. Start picks a random living unit of the requested type, or the
 * monster objective for MonsterTarget, points the camera at it, tells the server through the local
 * player's proxy and raises StartSpectating. TrySwitchTarget repeats the pick without the current
 * unit, and TryStop clears the state and raises StopSpectating. A scene change wipes the list,
 * both events and the running state.
 */
using MideRel.Extensions;
using MideRel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Spectating
{
    public static class SpectatingManager
    {
        public static event Action<GameObject> StartSpectating;

        public static event Action StopSpectating;

        /// <summary>
        /// Units may appear more than once, because AssignSpectatingBaseUnit does not check for
        /// duplicates. A unit added twice is twice as likely to be picked, and
        /// RemoveSpectatingBaseUnit removes only one copy.
        /// </summary>
        private static readonly List<BaseUnit> _baseUnitSpectators;

        private static bool _isSpecatating;
        /// <summary>
        /// Kept across TryStop and scene changes, so it holds the last started type until the next
        /// Start.
        /// </summary>
        private static SpectatingType _currentSpectatingType;
        private static BaseUnit _currentSpectatedBaseUnit;

        static SpectatingManager()
        {
            _baseUnitSpectators = new List<BaseUnit>();

            // Registered once for the lifetime of the static class, the first time any of its
            // members is used.
            SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
        }

        private static void SceneManagerOnActiveSceneChanged(Scene arg0, Scene scene)
        {
            // Subscriber lists are dropped on every scene change, so handlers from the previous
            // scene are not called and new listeners must subscribe after the scene loads.
            StartSpectating = null;
            StopSpectating = null;

            // Units from the old scene are forgotten so they cannot be picked as targets.
            _baseUnitSpectators.Clear();

            _isSpecatating = false;
            _currentSpectatedBaseUnit = null;
        }

        /// <summary>
        /// adds a BaseUnit as a spectating target
        /// </summary>
        public static void AssignSpectatingBaseUnit(BaseUnit baseUnit)
        {
            if (baseUnit == null)
            {
                Debug.LogWarning("No BaseUnit was provided. cannot assign to spectating manager");
                return;
            }

            _baseUnitSpectators.Add(baseUnit);
        }

        /// <summary>
        /// removes a BaseUnit as a spectating target
        /// </summary>
        public static void RemoveSpectatingBaseUnit(BaseUnit baseUnit)
        {
            _baseUnitSpectators.Remove(baseUnit);
        }

        /// <summary>
        /// Switches spectating target to another living BaseUnit of the same spectating type
        /// </summary>
        public static bool TrySwitchTarget()
        {
            if (!_isSpecatating)
            {
                Debug.Log("Tried to switch spectating while spectating is not running");
                return false;
            }

            // A non-empty list can still fail later: if the current unit is the only entry,
            // GetSpectatingTarget finds no other candidate and returns null.
            if (_baseUnitSpectators.IsNullOrEmpty())
            {
                Debug.Log("Not enough spectating targets. This is the only applicable spectating target, cannot switch");
                return false;
            }

            if (_currentSpectatedBaseUnit == null)
            {
                Debug.Log("No unit is currently being spectated. nothing to switch to");
                return false;
            }

            var spectatingTarget = GetSpectatingTarget(_baseUnitSpectators, _currentSpectatedBaseUnit, _currentSpectatingType);
            if (spectatingTarget == null)
            {
                Debug.LogWarning("Could not find an applicable spectating target to start spectating on");
                return false;
            }

            _currentSpectatedBaseUnit = spectatingTarget;
            SetSpectator(spectatingTarget);
            return true;
        }

        /// <summary>
        /// Check spectator target type and set spectating state
        /// </summary>
        /// <param name="spectatingType"> object type for spectating </param>
        public static void Start(SpectatingType spectatingType)
        {
            // MonsterTarget skips both the running check and the unit list. It follows the monster
            // objective directly, can run while spectating is already on, and leaves
            // _currentSpectatedBaseUnit unchanged.
            if (spectatingType == SpectatingType.MonsterTarget)
            {
                SetTargetSpectate(false);
                _currentSpectatingType = spectatingType;
                return;
            }

            if (_isSpecatating)
            {
                Debug.Log("Tried to start spectating while spectating is already running");
                return;
            }

            if (_baseUnitSpectators.IsNullOrEmpty())
            {
                Debug.Log("Not enough spectating targets. This is the only applicable spectating target, cannot switch");
                return;
            }

            // Passing null as the current unit means no unit is excluded from the pick.
            var spectatingTarget = GetSpectatingTarget(_baseUnitSpectators, null, spectatingType);
            if (spectatingTarget == null)
            {
                Debug.LogWarning("Could not find an applicable spectating target to start spectating on");
                return;
            }

            _currentSpectatingType = spectatingType;
            _currentSpectatedBaseUnit = spectatingTarget;
            SetSpectator(spectatingTarget);
        }

        /// <summary>
        /// get spectator target for spectating
        /// </summary>
        /// <param name="spectatableBaseUnits"> all spectatable objects </param>
        /// <param name="currentSpectatedBaseUnit"> object for spectate now </param>
        /// <param name="currentSepctatingType"> object type for spectating </param>
        private static BaseUnit GetSpectatingTarget(List<BaseUnit> spectatableBaseUnits, BaseUnit currentSpectatedBaseUnit, SpectatingType currentSepctatingType)
        {
            var potentialSpectatedTargets = new List<BaseUnit>();

            foreach (var spectatableBaseUnit in spectatableBaseUnits)
            {
                // Dead units are skipped rather than removed, so they stay in the list until
                // RemoveSpectatingBaseUnit is called.
                if (!spectatableBaseUnit.Damageable.IsAlive)
                {
                    Debug.LogWarning("Tried to get a dead spectating target! target was not removed upon local death (client side)");
                    continue;
                }

                if (spectatableBaseUnit == currentSpectatedBaseUnit)
                {
                    continue;
                }

                if (spectatableBaseUnit.SpectatingType != currentSepctatingType)
                {
                    continue;
                }

                potentialSpectatedTargets.Add(spectatableBaseUnit);
            }

            if (potentialSpectatedTargets.IsNullOrEmpty())
            {
                Debug.Log("No applicable spectating targets. This is the only applicable spectating target, cannot switch");
                return null;
            }

            // Range with int arguments excludes the upper bound, so three candidates give an index
            // of 0, 1 or 2.
            return potentialSpectatedTargets[UnityEngine.Random.Range(0, potentialSpectatedTargets.Count)];
        }

        /// <summary>
        /// set target for spectating
        /// </summary>
        private static void SetSpectator(BaseUnit baseUnit)
        {
            if (baseUnit == null)
            {
                Debug.LogWarning("Unable to SetSpectator, no baseUnit target was provided");
                return;
            }

            // If the unit has no NetworkIdentity, the netId lookup throws after the camera has
            // already moved, and the running flag is not set.
            CameraManager.instance.SetFollowTarget(baseUnit);

            PlayerControllerClient.Me.OwningProxy.CallCmdTrySpectateArmyUnit(baseUnit.GetComponent<NetworkIdentity>().netId.Value);

            StartSpectating.SafeInvoke(baseUnit.gameObject);
            _isSpecatating = true;
            
        }

        /// <summary>
        /// set target for spectating
        /// </summary>
        /// <param name="isArmy"> who is spectator target object : true - Army,  false - Monster </param>
        private static void SetTargetSpectate(bool isArmy)
        {
            // Start only calls this with false, so the monster objective is the one followed.
            var objectiveToSpectate = isArmy ? GameObjectiveManager.ArmyObjective : GameObjectiveManager.MonsterObjective;

            // Unlike SetSpectator, this follows the target's transform with a cinematic label and
            // does not update _currentSpectatedBaseUnit.
            CameraManager.instance.SetFollowTarget(objectiveToSpectate.ActiveTarget.transform, CinematicLabel.DefensePointDestructionStart);
            PlayerControllerClient.Me.OwningProxy.CallCmdTrySpectateArmyUnit(objectiveToSpectate.ActiveTarget.GetComponent<NetworkIdentity>().netId.Value);
            
            StartSpectating.SafeInvoke(objectiveToSpectate.ActiveTarget.gameObject);
            _isSpecatating = true;
        }

        /// <summary>
        /// unset spectating state if spectating is happening
        /// </summary>
        /// <returns> event handled </returns>
        public static bool TryStop()
        {
            // The camera target and spectating type are left as they are; only the current unit
            // and the running flag are cleared before listeners hear of the stop.
            if (_isSpecatating)
            {
                _currentSpectatedBaseUnit = null;
                _isSpecatating = false;
                StopSpectating.SafeInvoke();
                return true;
            }
            return false;
        }
    }
}
