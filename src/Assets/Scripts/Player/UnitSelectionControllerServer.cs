/*
 * Server side of unit selection for one player. InternalTryShowUnitSelectionToClient checks game
 * state and login, marks the player as choosing and sends the client a countdown. The client's
 * CmdSendSelection then goes through SelectUnitType, which validates and records the choice, may
 * send a game-starting message and starts a delayed spawn. Each spawned unit reports its deaths
 * back here, and a non-suicide death of a non-monster unit during Running schedules a respawn of
 * the last chosen data. Monster players get a timeout that picks for them, using an override sent
 * through CmdOverrideSelection or a free monster type.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Messages;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.StateMachine.States;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.Networking;
using System.Collections;
using System.Collections.Generic;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// This should only exist on the server!
/// </summary>
public class UnitSelectionControllerServer : BaseUnitSelectionController
{
    /// <summary>
    /// Stretches spawn waits by 5%: a 10 second countdown waits 10.5 seconds, so the spawn lands
    /// after the countdown ends.
    /// </summary>
    private const float DELAYED_SPAWN_TIME_BUFFER_PERCENT = 1.05f;
    private const int MAX_SUGGESTIONS_TO_SHOW = 3;

    private bool _isChoosingUnit;
    private IEnumerator _autoSelectCoroutine;
    private UnitType _autoSelectMonsterType;
    private UnitEquippedItems _selectedUnitData;
    private bool _isLastDeathSuicide;

    public float TimeStartedChoosingUnit { get; private set; }

    public bool IsChoosingUnit
    {
        get { return _isChoosingUnit; }
        protected set
        {
            if (value)
            {
                // Records when choosing began each time the flag is set to true.
                TimeStartedChoosingUnit = Time.time;
            }
            _isChoosingUnit = value;
        }
    }

    /// <summary>
    /// If not call from the controller, check if IsChoosingUnit = false;
    /// </summary>
    public UnitEquippedItems LastChosenUnitData { get; protected set; }

    protected virtual void UnitDiedOnServer(Damageable damageable)
    {
        // The bool cast tests whether this component still exists. A death while the suicide flag
        // is set gets no automatic respawn.
        if (!(bool)this || _isLastDeathSuicide) { return; }
        // Monster units are never auto-respawned, and no respawn happens outside the Running
        // state.
        if (LastChosenUnitData.UnitType.IsMonsterUnitType() ||
            CobraStateMachine.Instance.GameState != GameStateType.Running) { return; }

        StartCoroutine(TryAutoRespawn());
    }

    protected virtual IEnumerator TryAutoRespawn()
    {
        yield return new WaitForSeconds(MonoSingleton<GlobalConfigManager>.instance.PlayerRespawnTime);

        // Conditions are checked again after the wait, because the state may have changed or a
        // unit may already be alive.
        if (CanSpawnUnitForPlayer() == false) { yield break; }

        InternalSpawnUnit(LastChosenUnitData);
    }

    private float GetTimeToSpawn()
    {
        if (CobraStateMachine.Instance.GameState == GameStateType.UnitSelection)
        {
            // During unit selection the wait ends at the shared unlock time and never goes below
            // zero.
            return Mathf.Max(GameUnitSelectionState.UnitSelectionUnlockTime - Time.time, 0);
        }
        // Otherwise the wait ends one respawn time after the last death. Died at 100, respawn time
        // 5, now 102 gives 100 + 5 - 102 = 3.
        return Mathf.Max(
            PlayerController.ServerController.LastUnitDiedTime +
            MonoSingleton<GlobalConfigManager>.instance.PlayerRespawnTime -
            Time.time, 0);
    }

    protected bool CanSelectUnit(bool logWarnings = false)
    {
        // Only states that allow selection pass. The checks below log warnings only when asked to.
        if (!CobraStateMachine.Instance.GameState.IsCanSelectUnitState()) { return false; }

        if (!PlayerController.ServerController.IsLoggedIn)
        {
            if (logWarnings)
            {
                Debug.LogWarning("Tried to show unit selection screen to player who hadn't logged in.", gameObject);
            }
            return false;
        }

        if (gameObject == null)
        {
            Debug.LogError("UnitSelectionControllerServer gameObject is null");
            return false;
        }
        return true;
    }

    protected virtual IEnumerator SpawnSelectionUnit(UnitEquippedItems unitSelectionData)
    {
        float delay = GetTimeToSpawn() * DELAYED_SPAWN_TIME_BUFFER_PERCENT;
        // After a suicide the spawn is not delayed; the flag is then cleared so the next spawn
        // waits normally.
        if (!_isLastDeathSuicide)
        {
            yield return new WaitForSeconds(delay);
        }

        _isLastDeathSuicide = false;
        // Checked after the wait because the state may have changed in the meantime.
        if (!CanSpawnUnitForPlayer())
        {
            yield break;
        }
        InternalSpawnUnit(unitSelectionData);
    }

    protected virtual void InternalSpawnUnit(UnitEquippedItems unitSelectionData, Vector3? position = null)
    {
        IPromise<BaseUnit> spawnPromise = PlayerController.ServerController.SpawnUnit(unitSelectionData, position);
        spawnPromise.Done(baseUnit =>
        {
            // Every spawned unit reports its death here, which drives automatic respawn.
            baseUnit.Damageable.Died += UnitDiedOnServer;
            baseUnit.Damageable.Suicided += () =>
            {
                // While this flag is set, UnitDiedOnServer skips auto-respawn and
                // SpawnSelectionUnit skips its wait and then clears the flag.
                _isLastDeathSuicide = true;
            };
        });
    }

    protected bool CanSpawnUnitForPlayer()
    {
        // Blocks spawning outside Running, while the player is choosing, or while their current
        // unit is alive. Because && binds tighter than ||, the unit check acts as one condition.
        if (CobraStateMachine.Instance.GameState != GameStateType.Running || IsChoosingUnit || PlayerController.Unit &&
            PlayerController.Unit.Damageable.IsAlive) { return false; }
        return true;
    }

    public virtual void InternalTryShowUnitSelectionToClient(bool immediate = false)
    {
        if (CanSelectUnit(true) == false) { return; }

        // Cancels pending spawns, respawns and auto-selection so none of them acts while the
        // screen is open.
        StopAllCoroutines();
        IsChoosingUnit = true;
        // An immediate show sends a zero countdown.
        float time = immediate ? 0 : GetTimeToSpawn();

        var showUnitSelectionScreenMessage = new ShowUnitSelectionScreenMessage
        {
            ServerTimestamp = NetworkTransport.GetNetworkTimestamp(),
            ScreenDuration = time,
            IsMonsterSelection = IsSelectingMonster
        };
        // The timestamp lets the client subtract transit delay from ScreenDuration.
        connectionToClient.SendByChannel((short)NetworkMessageType.UnitSelectionStarted, showUnitSelectionScreenMessage, (byte)QosType.ReliableFragmented);

        // Only monster players get a server-side timeout; army players stay on the screen until
        // they pick.
        if (IsSelectingMonster)
        {
            _autoSelectCoroutine = AutoSelectUnitAfterTimeout();
            StartCoroutine(_autoSelectCoroutine);
        }
    }

    private IEnumerator AutoSelectUnitAfterTimeout()
    {
        yield return new WaitForSeconds(GetTimeToSpawn());
        if (IsChoosingUnit)
        {
            // _selectedUnitData holds the client's latest override. If none was sent it is null,
            // and SelectUnitType picks a monster type.
            SelectUnitType(_selectedUnitData);
        }
        _autoSelectCoroutine = null;
    }

    protected UnitEquippedItems GetAutoSelectMonsterType()
    {
        // Collects the types monster players have already chosen, skipping players who have no
        // choice yet.
        List<PlayerControllerServer> monsterPlayerControllersServer = MonsterSpawnManager.Instance.AllMonsterPlayerControllersServer;
        List<UnitType> alreadyChosenMonsterTypes = new List<UnitType>();
        foreach (PlayerControllerServer playerController in monsterPlayerControllersServer)
        {
            UnitEquippedItems chosenUnitData = playerController.UnitSelectionControllerServer.LastChosenUnitData;
            if (chosenUnitData == null) { continue; }
            alreadyChosenMonsterTypes.Add(chosenUnitData.UnitType);
        }

        if (alreadyChosenMonsterTypes.Count > 0)
        {
            var remainingMonsterTypes = new List<UnitType>();
            foreach (var unitType in UnitSelectionManager.SelectableMonsterUnitTypes)
            {
                remainingMonsterTypes.Add(unitType);
            }

            // Removing from the end keeps the remaining indices valid while the list shrinks.
            for (int i = remainingMonsterTypes.Count - 1; i >= 0; i--)
            {
                var monsterType = remainingMonsterTypes[i];
                if (alreadyChosenMonsterTypes.Contains(monsterType))
                {
                    remainingMonsterTypes.RemoveAt(i);
                }
            }

            if (remainingMonsterTypes.Count > 0)
            {
                return new UnitEquippedItems
                {
                    UnitType = remainingMonsterTypes[Random.Range(0, remainingMonsterTypes.Count)]
                };
            }
        }


        // Used when no monster player has chosen yet or every selectable type is taken.
        return new UnitEquippedItems
        {
            UnitType = _autoSelectMonsterType
        };
    }

    private void OverrideSelection(UnitEquippedItems unitSelectionData)
    {
        // The override is only stored here; it is used when the auto-select timeout fires.
        _selectedUnitData = unitSelectionData;
    }

    protected void SelectUnitType(UnitEquippedItems unitSelectionData)
    {
        if (unitSelectionData == null)
        {
            if (IsSelectingMonster)
            {
                // A null monster choice is replaced by an automatic pick; a null army choice
                // reopens the screen.
                unitSelectionData = GetAutoSelectMonsterType();
            }
            else
            {
                TryShowUnitSelectionToClient();
                Debug.LogError("Unit selected null army type!");
                return;
            }
        }

        // A selection ends the pending timeout so it cannot select a second time.
        if (_autoSelectCoroutine != null)
        {
            StopCoroutine(_autoSelectCoroutine);
            _autoSelectCoroutine = null;
        }

        if (CanSelectUnit(true) == false) { return; }

        bool validSelection = PlayerController.ServerController.ValidateEquippedItemsSelection(unitSelectionData);
        if (validSelection == false)
        {
            if (IsSelectingMonster)
            {
                // An invalid monster pick keeps its type if it is a monster type, otherwise
                // becomes Bruiser, and gets a single default ability slot.
                UnitType type = unitSelectionData != null && unitSelectionData.UnitType.IsMonsterUnitType()
                ? unitSelectionData.UnitType : UnitType.Bruiser;

                unitSelectionData = new UnitEquippedItems(type, new AbilityType[1]);
            }
            else
            {
                // An invalid army pick reopens the selection screen instead of spawning.
                TryShowUnitSelectionToClient();
                return;
            }
        }

        LastChosenUnitData = unitSelectionData;
        StopAllCoroutines();
        // Choosing must be cleared before the spawn coroutine starts, or CanSpawnUnitForPlayer
        // would refuse the spawn.
        IsChoosingUnit = false;

        // The starting countdown is sent only during UnitSelection with time left.
        TrySendGameStartingMessage(LastChosenUnitData.UnitType);
        StartCoroutine(SpawnSelectionUnit(unitSelectionData));
    }

    /// <summary>
    /// This should only be called by the game state when running the GameUnitSelectionState
    /// </summary>
    public static void TryShowRoundStartUnitSelectionToAllPlayers()
    {
        foreach (PlayerControllerServer playerControllerServer in ServerPlayerManager.AllPlayers)
        {
            // Players who cannot select are skipped without warnings.
            if (playerControllerServer.UnitSelectionControllerServer.CanSelectUnit() == false) { continue; }

            playerControllerServer.UnitSelectionControllerServer.InternalTryShowUnitSelectionToClient();
        }
    }

    /// <summary>
    /// This should only be called by the game state when running the GameUnitSelectionState
    /// </summary>
    public static void TryShowUnitSelectionToArmyUnits()
    {
        // Searches every controller in the scene and shows the screen only to army players,
        // skipping monsters.
        UnitSelectionControllerServer[] unitSelectionControllers =
            FindObjectsOfType<UnitSelectionControllerServer>();

        foreach (UnitSelectionControllerServer playerControllerServer in unitSelectionControllers)
        {
            if (playerControllerServer.IsSelectingMonster) { continue; }
            playerControllerServer.TryShowUnitSelectionToClient();
        }
    }

    public void TryShowUnitSelectionToClient(bool immediate = false)
    {
        InternalTryShowUnitSelectionToClient(immediate);
    }

    /// <summary>
    /// Waits and shows only if the caller starts it as a coroutine.
    /// </summary>
    public IEnumerator TryShowUnitSelectionToClientDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        TryShowUnitSelectionToClient();
    }

    public void CmdSendSelection(UnitType selectedUnitType, byte[] abilities)
    {
        SelectUnitType(new UnitEquippedItems(selectedUnitType, abilities));
    }

    public void CmdOverrideSelection(UnitType selectedUnitType, byte[] abilities)
    {
        OverrideSelection(new UnitEquippedItems(selectedUnitType, abilities));
    }

    /// <summary>
    /// This method is so we can override the way the spawning works, used in the unit tests
    /// </summary>
    public virtual void SpawnUnit(UnitEquippedItems unitSelectionData, Vector3? position = null)
    {
        InternalSpawnUnit(unitSelectionData, position);
    }

    public virtual void TrySendGameStartingMessage(UnitType unitType)
    {
        float unitSpawnTime = GetTimeToSpawn();
        // Nothing is sent when the countdown has already run out or the state is not
        // UnitSelection.
        if (unitSpawnTime <= 0) { return; }
        if (CobraStateMachine.Instance.GameState != GameStateType.UnitSelection) { return; }

        var gameStartingMessage = new GameStartingMessage
        (
            (short)unitType,
            unitSpawnTime,
            NetworkTransport.GetNetworkTimestamp()
        );
        connectionToClient.SendByChannel((short)NetworkMessageType.UnitSelection, gameStartingMessage,
            (byte)QosType.ReliableFragmented);
    }

    public virtual void SetAutoSelectMonsterType(UnitType monsterType)
    {
        _autoSelectMonsterType = monsterType;
    }

    public void CmdRequestUnitSpawn()
    {
        // The request only reopens the selection screen; the spawn follows once a unit is chosen.
        if (CanSelectUnit() == false) { return; }
        TryShowUnitSelectionToClient();
    }
}
