/*
 * Turns server-side gameplay events into analytics events and heatmap data, all sent through one
 * static analytics manager. Init creates that manager once, when configuration enables analytics,
 * and starts a heatmap sampling loop. On every call Init then re-attaches its handlers to player,
 * state-machine, round-over, disconnection, friends and capture-point events. The handlers read
 * per-unit round data, score data and player controllers, fill events through the layered TrySet
 * helpers (player fields, then unit fields, then exit-round or end-round fields) and pass them to
 * LogEvent, which stamps the server event type. Global round and capture-gate events are skipped
 * when no human took part, and the round-over handler flushes the queued events and the heatmap
 * data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Analytics;
using Analytics.Events.Base;
using Analytics.Events.Friends;
using Analytics.Events.Meta;
using Analytics.Events.Round;
using Assets.Scripts.Abilities;
using Assets.Scripts.Analytics.Events;
using Assets.Scripts.Analytics.Events.Base;
using Assets.Scripts.Analytics.Events.Data;
using Assets.Scripts.Analytics.Events.Round;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Server;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Units.Controllers;
using Assets.Scripts.Units.Network;
using Assets.Scripts.Utils;
using MideRel;
using MideRel.Analytics;
using MideRel.Extensions;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Analytics
{
    public static class ServerAnalyticsManager
    {
        /// <summary>
        /// LogEvent writes the name of this value onto every CobraAbstractEvent, so all events
        /// logged here carry the same server event type.
        /// </summary>
        private static readonly global::Analytics.EventType _eventType = global::Analytics.EventType.GameServer;

        /// <summary>
        /// Set by Init and kept for the life of the process. It stays null when analytics is
        /// disabled or creation fails; Init then returns before attaching any handler, so no
        /// handler that uses it can run.
        /// </summary>
        private static CobraAnalyticsManager _analyticsManager;

        public static void Init()
        {
            // Only a call that finds no manager creates it, binds the heatmap manager and starts
            // the sampling loop; later calls go straight to the subscriptions.
            if (_analyticsManager == null)
            {
                // With analytics disabled the method returns here on every call, so none of the
                // handlers below is ever attached.
                if (!StaticConfigurationManager.SharedConfiguration.AnalyticsEnabled)
                    return;

                // A null result is logged and the method returns before subscribing, so a later
                // Init call tries to create the manager again.
                _analyticsManager = CobraAnalyticsManagerInitialiser.InstantiateAnalyticsManager(StaticConfigurationManager.AnalyticsManagerConfiguration);
                if (_analyticsManager == null)
                {
                    Debug.LogError("Unable to initialize server analytics manager");
                    return;
                }

                // The heatmap manager is initialised with the same analytics manager instance,
                // before any unit can be registered with it by OnUnitSet.
                HeatmapManager.Init(_analyticsManager);
                // The loop never ends and runs on a shared helper object; because it starts only
                // inside the creation branch, just one sampling loop exists.
                global::MideRel.Utils.JBMonoHelper.HelperGameObject.StartCoroutine(PingHeatmapManager());
            }

            //Init runs each time the server goes idle: subscribe once, and to the current scene's managers
            BasePlayerController.UnitSet -= OnUnitSetToPlayer;
            // Removing a delegate that is not attached does nothing, so each remove-then-add pair
            // leaves exactly one subscription no matter how often Init runs.
            BasePlayerController.UnitSet += OnUnitSetToPlayer;
            PlayerControllerServer.PlayerLoggedIn -= OnPlayerLoggedIn;
            PlayerControllerServer.PlayerLoggedIn += OnPlayerLoggedIn;
            PlayerControllerServer.PlayerReconnected -= OnPlayerReconnected;
            PlayerControllerServer.PlayerReconnected += OnPlayerReconnected;
            CobraStateMachine.GameStateChanged -= OnGameStateChanged;
            CobraStateMachine.GameStateChanged += OnGameStateChanged;
            global::StateMachine.Base.BaseRoundOverState.RoundOverResponseServer -= RoundOverResponseServer;
            global::StateMachine.Base.BaseRoundOverState.RoundOverResponseServer += RoundOverResponseServer;

            // The network and friends managers are singletons that may not exist yet; when one is
            // missing its events are not hooked on this call, and a later Init call hooks them.
            if (WelrenexNetworkManager.Instance != null)
            {
                WelrenexNetworkManager.Instance.StartPlayerDisconnection -= OnStartPlayerDisconnection;
                WelrenexNetworkManager.Instance.StartPlayerDisconnection += OnStartPlayerDisconnection;
            }

            if (SessionFriendsManager.Instance != null)
            {
                SessionFriendsManager.Instance.JoinSuccess -= OnJoinFriendSuccess;
                SessionFriendsManager.Instance.JoinSuccess += OnJoinFriendSuccess;
                SessionFriendsManager.Instance.SquadSuccess -= OnSquadSuccess;
                SessionFriendsManager.Instance.SquadSuccess += OnSquadSuccess;
                SessionFriendsManager.Instance.SquadFailed -= OnSquadFailed;
                SessionFriendsManager.Instance.SquadFailed += OnSquadFailed;
            }

            // Only the capture point manager found now is hooked, and the removal before each add
            // affects only this instance's events.
            var capturePointManager = MonoSingleton<CapturePointManager>.instance;
            if (capturePointManager != null)
            {
                capturePointManager.CapturePointActivated -= OnCapturePointActivated;
                capturePointManager.CapturePointActivated += OnCapturePointActivated;
                capturePointManager.CapturePointCaptured -= OnCapturePointCaptured;
                capturePointManager.CapturePointCaptured += OnCapturePointCaptured;
            }
        }

        // A player controller sets its unit before binding it (BasePlayerController.AssociateUnit): OnUnitSet waits for
        // the unit's player controller, which tells a bot's unit and the player's public id.
        private static void OnUnitSetToPlayer(BaseUnit unit)
        {
            // A null unit goes straight through and OnUnitSet drops it; a unit whose controller is
            // already bound needs no waiting.
            if (unit == null || unit.PlayerController != null)
            {
                OnUnitSet(unit);
                return;
            }

            // The delegate is declared before it is assigned so the lambda can name itself, remove
            // itself on its first call and run only once.
            Action<BasePlayerController> assigned = null;
            assigned = controller =>
            {
                unit.PlayerControllerAssigned -= assigned;
                OnUnitSet(unit);
            };
            unit.PlayerControllerAssigned += assigned;
        }

        /// <summary>
        /// Runs forever, asking the heatmap manager once per second to sample the positions of
        /// registered units. WaitForSeconds counts scaled game time, so a paused time scale also
        /// pauses sampling.
        /// </summary>
        private static IEnumerator PingHeatmapManager()
        {
            for (;;)
            {
                yield return new WaitForSeconds(1);
                HeatmapManager.Instance.TryCollectPositionData();
            }
        }

        /// <summary>
        /// Bots are skipped, so heatmap positions, damage, score and deaths cover human-controlled
        /// units only.
        /// </summary>
        private static void OnUnitSet(BaseUnit unit)
        {
            if (unit == null || unit.IsBotPlayer)
                return;

            // The registration time is Time.time, the scaled game clock at this moment.
            HeatmapManager.Instance.RegisterUnitForPositionData(unit, Time.time);

            // OnUnitDied removes these three handlers again when the unit dies.
            unit.Damageable.Died += OnUnitDied;
            unit.EventHandler.DamageInflicted += OnDamageInflicted;
            unit.ScoreIncrease += OnScoreIncrease;
        }

        /// <summary>
        /// The score is credited to the unit passed with the event; the ability is not used.
        /// </summary>
        private static void OnScoreIncrease(BaseAbility ability, float score, BaseUnit unit)
        {
            HeatmapManager.Instance.AddUnitScore(unit, score);
        }

        /// <summary>
        /// Damage is credited to the damaging unit, not to the damaged one.
        /// </summary>
        private static void OnDamageInflicted(BaseAbility ability, float damage, Damageable damageable, BaseUnit damager)
        {
            HeatmapManager.Instance.AddUnitDamage(damager, damage);
        }

        /// <summary>
        /// Detaches the handlers that OnUnitSet attached, takes a final position sample and the
        /// death point and unit type, and only then removes the unit from sampling, so the final
        /// sample is taken while it is still registered.
        /// </summary>
        private static void OnUnitDied(Damageable damageable)
        {
            damageable.Died -= OnUnitDied;
            damageable.BaseUnit.EventHandler.DamageInflicted -= OnDamageInflicted;
            damageable.BaseUnit.ScoreIncrease -= OnScoreIncrease;
            HeatmapManager.Instance.CollectPositionData(damageable.BaseUnit);
            HeatmapManager.Instance.CollectDeathData(damageable.transform, damageable.BaseUnit.Type);
            HeatmapManager.Instance.UnregisterUnitForPositionData(damageable.BaseUnit);
        }

        private static void OnJoinFriendSuccess(PlayerControllerServer playerControllerServer, PlayerControllerServer friendController)
        {
            // One event per join, keyed by the joining player and carrying the friend's public id
            // and arena.
            var joinFriendSuccessEvent = new JoinFriendSuccessEvent(playerControllerServer.PublicId)
            {
                RemoteUserID = friendController.PublicId,
                RemoteUserArena = friendController.PlayerArena
            };
            LogEvent(joinFriendSuccessEvent);
        }

        private static void OnSquadSuccess(SessionFriendsManager.Squad squad)
        {
            // Logs one event per member, naming as remote user the first other member in list
            // order. With members A, B and C: A's event names B, while B's and C's name A.
            for(var i = 0; i < squad.Members.Count; ++i)
            {
                var squadMember = squad.Members[i];
                var remoteUser = squad.Members.Where(memeber => memeber != squadMember).ToArray().FirstOrDefault();
                var squadSuccessEvent = new SquadSuccessEvent(squadMember.PublicId)
                {
                    RemoteUserID = remoteUser.PublicId,
                    RemoteUserArena = remoteUser.PlayerArena
                };
                LogEvent(squadSuccessEvent);
            }
        }

        private static void OnSquadFailed(SessionFriendsManager.Squad squad, InSessionFriendStatusType inSessionFriendStatusType)
        {
            // Every member gets an event with the same failure status name and the same missing
            // squad-mate id.
            for(var i = 0; i < squad.Members.Count; ++i)
            {
                var squadMember = squad.Members[i];
                var squadFailEvent = new SquadFailEvent(squadMember.PublicId)
                {
                    FailData = inSessionFriendStatusType.ToString(),
                    MissingRemoteUserID = squad.MissingSquadMateId
                };
                LogEvent(squadFailEvent);
            }
        }

        /// <summary>
        /// True if any human is connected now, or if the RoundData counters show a human joined
        /// during the round or was present when it started.
        /// </summary>
        private static bool DidHumanPlayersPlayInRound()
        {
            return ServerPlayerManager.AllHumanPlayers.Any() ||
                   //In case human players left the match before end round game event was sent
                   RoundData.PlayersJoinedInRoundCounter > 0 || RoundData.HumanPlayersInRoundStart > 0;
        }

        private static void OnCapturePointActivated(int capturePointIndex)
        {
            //Sending events for rounds with at least 1 human player
            if (!DidHumanPlayersPlayInRound())
                return;
            // Global events are keyed by the server id instead of a player id; the gate index is
            // sent as its decimal string.
            var capturePointActivateEvent = new GlobalCaptureGateActivationEvent(WelrenexNetworkManager.ServerId)
            {
                CaptureGateID = capturePointIndex.ToString()
            };
            LogEvent(capturePointActivateEvent);
        }

        private static void OnCapturePointCaptured(int capturePointIndex, int amountOfMonsters)
        {
            //Sending events for rounds with at least 1 human player
            if (!DidHumanPlayersPlayInRound())
                return;
            // Same human check and keying as activation, plus the monster count passed with the
            // capture.
            var capturePointCapturedEvent = new GlobalCaptureGateBrokenEvent(WelrenexNetworkManager.ServerId)
            {
                CaptureGateID = capturePointIndex.ToString(),
                TotalMonsters = amountOfMonsters
            };
            LogEvent(capturePointCapturedEvent);
        }

        private static void RoundOverResponseServer(UnitMetaType winningTeam, RoundOverPlayerResult[] roundOverPlayerResults, List<RoundEndPlayerData> roundEndPlayerDatas)
        {
            //Sending events for rounds with at least 1 human player
            if (!DidHumanPlayersPlayInRound())
                return;
            
            // Team counts use each controller's LastUnitType, so a player counts for the team of
            // the unit they had last. A controller whose type passes neither the army nor the
            // monster check is counted in neither.
            var armyPlayersInRoundAmount = ServerPlayerManager.AllHumanPlayers.Count(playerController => playerController.LastUnitType.IsArmyUnitType());
            var armyBotsInRoundAmount = ServerPlayerManager.AllBotPlayers.Count(playerContoller => playerContoller.LastUnitType.IsArmyUnitType());
            var monsterPlayersInRoundAmount = ServerPlayerManager.AllHumanPlayers.Count(playerController => playerController.LastUnitType.IsMonsterUnitType());
            var monsterBotsInRoundAmount = ServerPlayerManager.AllBotPlayers.Count(playerController => playerController.LastUnitType.IsMonsterUnitType());

            // Elapsed time is the configured round length minus the time left, e.g. RoundTime 300
            // with 45 remaining gives 255.
            var roundDuration = MonoSingleton<GlobalConfigManager>.instance.RoundTime - RoundTimeManager.Instance.RemainingTimeSyncVar;
            
            var topMonsterDatum = ScoreManager.Instance.GetTopMonsterScoreData();

            var armyScoreDatas = ScoreManager.Instance.GetArmyScoreDatas();
            // Army entries are taken in the order ScoreManager returns them; the first three
            // become first, second and third place.
            var topThreeArmyPlayerControllerServers = armyScoreDatas
                .Take(3)
                .Select(x => x.PlayerControllerServer)
                .ToArray();

            // Ids stay empty strings when there is no data, and bots are reported by the fixed
            // text BotPlayer instead of a public id.
            var bestMonsterPlayerId = string.Empty;
            if(topMonsterDatum != null)
                bestMonsterPlayerId = !topMonsterDatum.PlayerControllerServer.IsBot ? topMonsterDatum.PlayerControllerServer.PublicId : "BotPlayer";
            else
                Debug.LogError("No top monster selected");
            
            var firstPlacePlayerId = string.Empty; 
            var secondPlacePlayerId = string.Empty;
            var thirdPlacePlayerId = string.Empty;
            // Places are filled only when three entries were taken, which Take(3) allows only when
            // at least three exist. With two army entries all three ids stay empty and an error is
            // logged.
            if(!topThreeArmyPlayerControllerServers.IsNullOrEmpty() && topThreeArmyPlayerControllerServers.Length == 3)
            {
                firstPlacePlayerId = !topThreeArmyPlayerControllerServers[0].IsBot ? topThreeArmyPlayerControllerServers[0].PublicId : "BotPlayer";
                secondPlacePlayerId = !topThreeArmyPlayerControllerServers[1].IsBot ? topThreeArmyPlayerControllerServers[1].PublicId : "BotPlayer";
                thirdPlacePlayerId = !topThreeArmyPlayerControllerServers[2].IsBot ? topThreeArmyPlayerControllerServers[2].PublicId : "BotPlayer";
            }
            else
            {
                Debug.LogError($"There are only {topThreeArmyPlayerControllerServers.Length} army units for scoring (should be at least 3)");
            }
            
            // ArmyPlayersJoinedRoundAmount reuses the RoundData join counter that
            // DidHumanPlayersPlayInRound also reads.
            var roundEndEvent = new GlobalRoundEndEvent(WelrenexNetworkManager.ServerId)
            {
                ArmyPlayersEndRound = armyPlayersInRoundAmount,
                MonsterPlayersEndRound = monsterPlayersInRoundAmount,
                ArmyBotsEndRound = armyBotsInRoundAmount,
                MonsterBotsEndRound = monsterBotsInRoundAmount,
                ArmyPlayersJoinedRoundAmount = RoundData.PlayersJoinedInRoundCounter,
                RoundDuration = roundDuration,
                WinningTeam = winningTeam.ToString(),
                BestMonsterPlayerId = bestMonsterPlayerId,
                FirstPlacePlayerId = firstPlacePlayerId,
                SecondPlacePlayerId = secondPlacePlayerId,
                ThirdPlacePlayerId = thirdPlacePlayerId,
                NumCaptureGate = MonoSingleton<CapturePointManager>.instance.NumberOfCapturePoints,
                CaptureGateBroken = MonoSingleton<CapturePointManager>.instance.NumberOfCapturePointsCaptured
            };
            LogEvent(roundEndEvent);

            // Per-player events follow the global one. A result is skipped when its id maps to no
            // controller, to a bot, or to a controller without a current unit.
            foreach (var roundOverPlayerResult in roundOverPlayerResults)
            {
                var playerControllerServer = ServerPlayerManager.GetPlayerControllerByPlayerId(roundOverPlayerResult.Id);
                if (playerControllerServer == null)
                    continue;
                if (playerControllerServer.IsBot)
                    continue;
                if (playerControllerServer.Unit == null)
                    continue;

                var unit = playerControllerServer.Unit;
                // Rank comes from the RoundEndPlayerData entry with the same id, and is 0 when no
                // entry matches.
                var unitIndexInRoundByIdData = roundEndPlayerDatas.FirstOrDefault(x => x.Id == roundOverPlayerResult.Id);
                var rank = unitIndexInRoundByIdData == null ? 0 : unitIndexInRoundByIdData.RoundRank;
                // The current unit type picks the event. Any type that is not army is handled as
                // monster, and the round data is cast to the matching subclass, so the cast throws
                // if the unit holds the other kind.
                if (unit.Type.IsArmyUnitType())
                {
                    var armyDataEndRoundEvent = new ArmyEndRoundEvent(playerControllerServer.PublicId);
                    if (!TrySetBaseRoundEndEvent(unit, roundOverPlayerResult, rank, armyDataEndRoundEvent))
                        continue;

                    var armyUnitRoundData = (ArmyUnitRoundData)unit.BaseUnitRoundData;
                    // Damage is read per ability slot, using the indexes AbilityUtil gives for the
                    // army side.
                    armyDataEndRoundEvent.MainAbilityDamageDone = armyUnitRoundData.GetDamageDoneWithAbility(AbilityUtil.GetMainAbilityIndex(unit.Type.IsArmyUnitType()));
                    armyDataEndRoundEvent.SecondaryAbilityDamageDone = armyUnitRoundData.GetDamageDoneWithAbility(AbilityUtil.GetSecondaryAbilityIndex(unit.Type.IsArmyUnitType()));
                    
                    LogEvent(armyDataEndRoundEvent);
                }
                else
                {
                    var monsterDataEndRoundEvent = new MonsterEndRoundEvent(playerControllerServer.PublicId);
                    var wasBaseSet = TrySetBaseRoundEndEvent(unit, roundOverPlayerResult, rank, monsterDataEndRoundEvent);
                    if (!wasBaseSet)
                        continue;

                    var monsterUnitRoundData = (MonsterUnitRoundData)unit.BaseUnitRoundData;
                    // Index 0 is read as the default ability, next to the main and secondary
                    // indexes AbilityUtil gives for the monster side.
                    monsterDataEndRoundEvent.DefaultAbilityKillingAmount = monsterUnitRoundData.GetKillsAmountWithAbility(0);
                    monsterDataEndRoundEvent.MainAbilityKillingAmount = monsterUnitRoundData.GetKillsAmountWithAbility(AbilityUtil.GetMainAbilityIndex(unit.Type.IsArmyUnitType()));
                    monsterDataEndRoundEvent.SecondaryAbilityKillingAmount = monsterUnitRoundData.GetKillsAmountWithAbility(AbilityUtil.GetSecondaryAbilityIndex(unit.Type.IsArmyUnitType()));
                    monsterDataEndRoundEvent.SteppedOnKillingAmount = monsterUnitRoundData.SteppedOnKillingAmount;
                    monsterDataEndRoundEvent.BuildingsDestroyed = monsterUnitRoundData.BuildingsDestroyed;
                    monsterDataEndRoundEvent.DistanceTraveled = monsterUnitRoundData.DistanceTraveled;
                    LogEvent(monsterDataEndRoundEvent);
                }
            }

            // Sends everything queued by LogEvent, including the events built above. The heatmap
            // flag is true only when the monster team won.
            _analyticsManager.SubmitAllPendingEvents();

            //Submit heatmap data, since round has ended
            HeatmapManager.Instance.SendAllData(winningTeam == UnitMetaType.Monster);
        }

        private static void OnGameStateChanged(GameStateType gameStateType)
        {
            // A change to Running marks the round start; other states are ignored, and nothing is
            // logged if no human is connected at that moment.
            if (gameStateType != GameStateType.Running)
                return;
            
            var humanPlayersInRoundAmount = ServerPlayerManager.AllHumanPlayers.Count();

            //In case human players left the match before round has started
            if (humanPlayersInRoundAmount <= 0)
                return;
            
            // This repeats the human count read above. Army counts are found by subtraction, so
            // anyone not selecting a monster counts as army, e.g. 5 humans with 2 selecting
            // monster give 3 army players.
            var unitsAmountInRound = ServerPlayerManager.AllHumanPlayers.Count();
            var botPlayersAmountInRound = ServerPlayerManager.AllBotPlayers.Count();

            var monsterPlayersInRoundAmount = ServerPlayerManager.AllHumanPlayers.Count(playerController => playerController.UnitSelectionControllerServer.IsSelectingMonster);
            var monsterBotsInRoundAmount = ServerPlayerManager.AllBotPlayers.Count(playerController => playerController.UnitSelectionControllerServer.IsSelectingMonster);

            var armyPlayersInRoundAmount = unitsAmountInRound - monsterPlayersInRoundAmount;
            var armyBotsInRoundAmount = botPlayersAmountInRound - monsterBotsInRoundAmount;

            // Average ranks from GameDirector go through Mathf.RoundToInt, which rounds to the
            // nearest int and sends an exact .5 to the even neighbour, e.g. 2.5 gives 2.
            var roundStartEvent = new GlobalRoundStartEvent(WelrenexNetworkManager.ServerId)
            {
                ArmyBotsInRound = armyBotsInRoundAmount,
                ArmyPlayersInRound = armyPlayersInRoundAmount,
                MonsterBotsInRound = monsterBotsInRoundAmount,
                MonsterPlayersInRound = monsterPlayersInRoundAmount,
                ArmyRank = Mathf.RoundToInt(GameDirector.Instance.GetAverageArmyPlayersRank()),
                MonsterRank = Mathf.RoundToInt(GameDirector.Instance.GetAverageMonsterPlayersRank())
            };
            LogEvent(roundStartEvent);
        }

        /// <summary>
        /// Bots get no mount or spawn handlers. Removing before adding keeps one subscription per
        /// controller, which matters because OnPlayerReconnected runs this again for the same
        /// controller; OnStartPlayerDisconnection removes the same three handlers.
        /// </summary>
        private static void OnPlayerLoggedIn(PlayerControllerServer playerControllerServer)
        {
            if (playerControllerServer.IsBot)
                return;

            playerControllerServer.ClientController.NetworkMountableUnitControls.EnteredMountableUnit -= OnEnteredMountableUnit;
            playerControllerServer.ClientController.NetworkMountableUnitControls.ExitedMountableUnit -= OnExitedMountableUnit;
            playerControllerServer.UnitSpawned -= OnUnitSpawnedServer;

            playerControllerServer.ClientController.NetworkMountableUnitControls.EnteredMountableUnit += OnEnteredMountableUnit;
            playerControllerServer.ClientController.NetworkMountableUnitControls.ExitedMountableUnit += OnExitedMountableUnit;
            playerControllerServer.UnitSpawned += OnUnitSpawnedServer;
        }

        /// <summary>
        /// Uses the login path to re-attach the per-player handlers, then logs the reconnection
        /// keyed by public id.
        /// </summary>
        private static void OnPlayerReconnected(PlayerControllerServer playerControllerServer)
        {
            OnPlayerLoggedIn(playerControllerServer);

            //Collect player reconnection data
            var playerReconnectionSuccessEvent = new ReconnectionSuccessEvent(playerControllerServer.PublicId);
            LogEvent(playerReconnectionSuccessEvent);
        }

        /// <summary>
        /// Each spawned unit gets a death handler, which detaches itself on its first call and is
        /// also removed when the player disconnects.
        /// </summary>
        private static void OnUnitSpawnedServer(PlayerControllerServer player, BaseUnit baseUnit)
        {
            baseUnit.Damageable.Died += OnUnitDiedServer;
        }

        /// <summary>
        /// Reports the unit the player leaves when mounting: its base unit fields, damage per
        /// ability slot, and the health ratios of both units at that moment. The player is found
        /// through the unit's controller, so the unit must still be bound to one.
        /// </summary>
        private static void OnEnteredMountableUnit(BaseUnit previousUnit, BaseNetworkedMountableUnit targetMountableUnit)
        {
            var playerControllerServer = previousUnit.PlayerController.ServerController;

            var enterMountableUnitEvent = new EnterMountableUnitEvent(playerControllerServer.PublicId);

            if (!TrySetBaseUnitRoundEvent(previousUnit, enterMountableUnitEvent))
                return;

            // Cast to army round data: this handler reads the leaving unit as an army unit.
            var armyUnitRoundData = (ArmyUnitRoundData)previousUnit.BaseUnitRoundData;
            enterMountableUnitEvent.MainAbilityDamageDone = armyUnitRoundData.GetDamageDoneWithAbility(AbilityUtil.GetMainAbilityIndex(previousUnit.Type.IsArmyUnitType()));
            enterMountableUnitEvent.SecondaryAbilityDamageDone = armyUnitRoundData.GetDamageDoneWithAbility(AbilityUtil.GetSecondaryAbilityIndex(previousUnit.Type.IsArmyUnitType()));
            enterMountableUnitEvent.UnitHealthPercentage = previousUnit.Damageable.LifeRatio;
            enterMountableUnitEvent.MountableUnitHealthPercentage = targetMountableUnit.Damageable.LifeRatio;

            LogEvent(enterMountableUnitEvent);
        }

        /// <summary>
        /// Same pattern as entering, but reports the gunner unit and only the mounted unit's health
        /// ratio.
        /// </summary>
        private static void OnExitedMountableUnit(BaseUnit gunnerUnit, BaseNetworkedMountableUnit baseNetworkedMountableUnit)
        {
            var playerControllerServer = gunnerUnit.PlayerController.ServerController;

            var exitMountableUnitEvent = new ExitMountableUnitEvent(playerControllerServer.PublicId);

            if (!TrySetBaseUnitRoundEvent(gunnerUnit, exitMountableUnitEvent))
                return;

            var armyUnitRoundData = (ArmyUnitRoundData)gunnerUnit.BaseUnitRoundData;
            exitMountableUnitEvent.MainAbilityDamageDone = armyUnitRoundData.GetDamageDoneWithAbility(AbilityUtil.GetMainAbilityIndex(gunnerUnit.Type.IsArmyUnitType()));
            exitMountableUnitEvent.SecondaryAbilityDamageDone = armyUnitRoundData.GetDamageDoneWithAbility(AbilityUtil.GetSecondaryAbilityIndex(gunnerUnit.Type.IsArmyUnitType()));
            exitMountableUnitEvent.MountableUnitHealthPercentage = baseNetworkedMountableUnit.Damageable.LifeRatio;

            LogEvent(exitMountableUnitEvent);
        }

        /// <summary>
        /// Detaches itself first, so it runs once per spawned unit even when it returns early
        /// below.
        /// </summary>
        private static void OnUnitDiedServer(Damageable damageable)
        {
            damageable.Died -= OnUnitDiedServer;

            // No event is logged for a unit without a human server controller, for a death outside
            // the Running state, or while the player's mount controls report IsMounting.
            if (damageable.BaseUnit == null ||
                damageable.BaseUnit.PlayerController == null ||
                damageable.BaseUnit.PlayerController.ServerController == null ||
                damageable.BaseUnit.PlayerController.ServerController.IsBot ||
                CobraStateMachine.Instance.GameState != GameStateType.Running ||
                damageable.BaseUnit.PlayerController.ClientController.NetworkMountableUnitControls.IsMounting)
            {
                return;
            }

            var baseUnit = damageable.BaseUnit;
            var playerControllerServer = baseUnit.PlayerController.ServerController;

            if (baseUnit.Type.IsArmyUnitType())
            {
                var armyUnitDiedEvent = new ArmyUnitDiedEvent(playerControllerServer.PublicId);

                if (!TrySetBaseUnitRoundEvent(baseUnit, armyUnitDiedEvent))
                    return;

                var armyUnitRoundData = (ArmyUnitRoundData)baseUnit.BaseUnitRoundData;
                armyUnitDiedEvent.IsSuicide = armyUnitRoundData.DidSuicide;
                armyUnitDiedEvent.MainAbilityDamageDone = armyUnitRoundData.GetDamageDoneWithAbility(AbilityUtil.GetMainAbilityIndex(baseUnit.Type.IsArmyUnitType()));
                armyUnitDiedEvent.SecondaryAbilityDamageDone = armyUnitRoundData.GetDamageDoneWithAbility(AbilityUtil.GetSecondaryAbilityIndex(baseUnit.Type.IsArmyUnitType()));
                // Killer fields stay unset for a suicide or when no killer unit was recorded; a
                // bot killer is reported as BotPlayer.
                if (armyUnitRoundData.KillerBaseUnit != null && !armyUnitRoundData.DidSuicide)
                {
                    armyUnitDiedEvent.KillingAbility = armyUnitRoundData.KillingAbilityType.ToString();
                    armyUnitDiedEvent.KillerPlayerId = !armyUnitRoundData.KillerBaseUnit.IsBotPlayer ? armyUnitRoundData.KillerBaseUnit.PublicId : "BotPlayer";
                    armyUnitDiedEvent.KillerUnitType = armyUnitRoundData.KillerBaseUnit.Type.ToString();
                }

                LogEvent(armyUnitDiedEvent);
            }
            else
            {
                var monsterUnitDiedEvent = new MonsterUnitDiedEvent(playerControllerServer.PublicId);

                if (!TrySetBaseUnitRoundEvent(baseUnit, monsterUnitDiedEvent))
                    return;

                var monsterUnitRoundData = (MonsterUnitRoundData)baseUnit.BaseUnitRoundData;
                monsterUnitDiedEvent.DefaultAbilityKillingAmount = monsterUnitRoundData.GetKillsAmountWithAbility(0);
                monsterUnitDiedEvent.MainAbilityKillingAmount = monsterUnitRoundData.GetKillsAmountWithAbility(AbilityUtil.GetMainAbilityIndex(baseUnit.Type.IsArmyUnitType()));
                monsterUnitDiedEvent.SecondaryAbilityKillingAmount = monsterUnitRoundData.GetKillsAmountWithAbility(AbilityUtil.GetSecondaryAbilityIndex(baseUnit.Type.IsArmyUnitType()));
                monsterUnitDiedEvent.SteppedOnKillingAmount = monsterUnitRoundData.SteppedOnKillingAmount;
                monsterUnitDiedEvent.BuildingsDestroyed = monsterUnitRoundData.BuildingsDestroyed;
                monsterUnitDiedEvent.DistanceTraveled = monsterUnitRoundData.DistanceTraveled;
                LogEvent(monsterUnitDiedEvent);
            }
        }

        /// <summary>
        /// Detaches every per-player handler first, including the death handler on the current
        /// unit, before deciding whether an exit event is due.
        /// </summary>
        private static void OnStartPlayerDisconnection(PlayerControllerServer playerControllerServer)
        {
            playerControllerServer.UnitSpawned -= OnUnitSpawnedServer;
            playerControllerServer.ClientController.NetworkMountableUnitControls.EnteredMountableUnit -= OnEnteredMountableUnit;
            playerControllerServer.ClientController.NetworkMountableUnitControls.ExitedMountableUnit -= OnExitedMountableUnit;

            if (playerControllerServer.Unit && playerControllerServer.Unit.Damageable)
                playerControllerServer.Unit.Damageable.Died -= OnUnitDiedServer;

            // Because && binds tighter than ||, the first clause is (IsBot && !IsBotTakeOver).
            // Exit events are therefore logged for humans and for take-over bots, and only while
            // the round is Running and the player has a unit.
            if (playerControllerServer.IsBot && !playerControllerServer.IsBotTakeOver || playerControllerServer.Unit == null ||
                CobraStateMachine.Instance.GameState != GameStateType.Running)
                return;

            var unit = playerControllerServer.Unit;

            if (unit.Type.IsArmyUnitType())
            {
                var armyExitRoundEvent = new ArmyExitRoundEvent(playerControllerServer.PublicId);

                if (!TrySetBaseExitRoundEvent(unit, armyExitRoundEvent))
                    return;

                var armyUnitRoundData = (ArmyUnitRoundData)unit.BaseUnitRoundData;
                armyExitRoundEvent.MainAbilityDamageDone = armyUnitRoundData.GetDamageDoneWithAbility(AbilityUtil.GetMainAbilityIndex(unit.Type.IsArmyUnitType()));
                armyExitRoundEvent.SecondaryAbilityDamageDone = armyUnitRoundData.GetDamageDoneWithAbility(AbilityUtil.GetSecondaryAbilityIndex(unit.Type.IsArmyUnitType()));

                // The rank figures come back asynchronously from WhenPlayerLeft. On success, Done
                // adds the earned and total rank points before logging; on rejection, the Catch
                // callback logs the event without them.
                WelrenexNetworkManager.Instance.WhenPlayerLeft(playerControllerServer.LoginResponse.PlayerId)
                    .Catch(exception =>
                    {
                        LogEvent(armyExitRoundEvent);
                    })
                    .Done(response =>
                    {
                        armyExitRoundEvent.TotalRankEarned = response.RankPoints;
                        armyExitRoundEvent.PlayerRank = response.TotalRankPoints;
                        LogEvent(armyExitRoundEvent);
                    });
            }
            else
            {
                var monsterExitRoundEvent = new MonsterExitRoundEvent(playerControllerServer.PublicId);

                if (!TrySetBaseExitRoundEvent(unit, monsterExitRoundEvent))
                    return;

                var monsterUnitRoundData = (MonsterUnitRoundData)unit.BaseUnitRoundData;
                monsterExitRoundEvent.DefaultAbilityKillingAmount = monsterUnitRoundData.GetKillsAmountWithAbility(0);
                monsterExitRoundEvent.MainAbilityKillingAmount = monsterUnitRoundData.GetKillsAmountWithAbility(AbilityUtil.GetMainAbilityIndex(unit.Type.IsArmyUnitType()));
                monsterExitRoundEvent.SecondaryAbilityKillingAmount = monsterUnitRoundData.GetKillsAmountWithAbility(AbilityUtil.GetSecondaryAbilityIndex(unit.Type.IsArmyUnitType()));
                monsterExitRoundEvent.SteppedOnKillingAmount = monsterUnitRoundData.SteppedOnKillingAmount;
                monsterExitRoundEvent.BuildingsDestroyed = monsterUnitRoundData.BuildingsDestroyed;
                monsterExitRoundEvent.DistanceTraveled = monsterUnitRoundData.DistanceTraveled;

                // Same asynchronous rank lookup and logging as the army branch.
                WelrenexNetworkManager.Instance.WhenPlayerLeft(playerControllerServer.LoginResponse.PlayerId)
                    .Catch(exception =>
                    {
                        LogEvent(monsterExitRoundEvent);
                    })
                    .Done(response =>
                    {
                        monsterExitRoundEvent.TotalRankEarned = response.RankPoints;
                        monsterExitRoundEvent.PlayerRank = response.TotalRankPoints;
                        LogEvent(monsterExitRoundEvent);
                    });
            }
        }
        
        /// <summary>
        /// Shared first layer for unit events, and every caller drops the event when it returns
        /// false. It fails on a null unit or a missing meta-state manager or unit selection
        /// controller. Otherwise it fills player fields, then alive and idle time, team, unit type,
        /// and for the main and secondary slots the equipped item, its armory level (0 when the
        /// item is not found) and the score gained.
        /// </summary>
        private static bool TrySetBaseUnitRoundEvent(BaseUnit unit, BaseUnitRoundEvent baseUnitRoundEvent)
        {   
            if (unit == null)
                return false;

            // The same slot indexes address both the equipped items and the per-ability score
            // data.
            var mainAbiltyIndex = AbilityUtil.GetMainAbilityIndex(unit.Type.IsArmyUnitType());
            var secondaryAbilityIndex = AbilityUtil.GetSecondaryAbilityIndex(unit.Type.IsArmyUnitType());

            var playerMetaStateManager = unit.PlayerController.ServerController.PlayerMetaStateManager;
            if (playerMetaStateManager == null)
                return false;

            var unitSelectionControllerServer = unit.PlayerController.ServerController.UnitSelectionControllerServer;
            if (unitSelectionControllerServer == null)
                return false;

            // This returns nothing, so missing player data inside it leaves fields unset while the
            // method still succeeds.
            PopulateBaseCobraPlayerEventData(baseUnitRoundEvent, unit.PlayerController.ServerController);

            var equippedItems = unit.UnitEquippedItems;

            // The int casts drop the fraction, e.g. 12.9 seconds becomes 12.
            baseUnitRoundEvent.UnitDuration = (int)unit.TimeAlive;
            baseUnitRoundEvent.NoInputDuration = (int)unit.NoInputDuration;
            baseUnitRoundEvent.Team = unit.Type.IsArmyUnitType() ? "Army" : "Monster";
            baseUnitRoundEvent.UnitType = unit.Type.ToString();
            baseUnitRoundEvent.MainAbilityType = equippedItems[mainAbiltyIndex].ToString();
            baseUnitRoundEvent.MainAbilityLevel = playerMetaStateManager.GetArmoryItemDataById(equippedItems[mainAbiltyIndex]) == null ? 0 : playerMetaStateManager.GetArmoryItemDataById(equippedItems[mainAbiltyIndex]).Level;
            baseUnitRoundEvent.SecondaryAbilityType = equippedItems[secondaryAbilityIndex].ToString();
            baseUnitRoundEvent.SecondaryAbilityLevel = playerMetaStateManager.GetArmoryItemDataById(equippedItems[secondaryAbilityIndex]) == null ? 0 : playerMetaStateManager.GetArmoryItemDataById(equippedItems[secondaryAbilityIndex]).Level;
            baseUnitRoundEvent.MainAbilityScore = unit.BaseUnitRoundData.GetScoreGainedWithAbility(AbilityUtil.GetMainAbilityIndex(unit.Type.IsArmyUnitType()));
            baseUnitRoundEvent.SecondaryAbilityScore = unit.BaseUnitRoundData.GetScoreGainedWithAbility(AbilityUtil.GetSecondaryAbilityIndex(unit.Type.IsArmyUnitType()));
            baseUnitRoundEvent.GemsEarned = unit.BaseUnitRoundData.GemsEarned;
            baseUnitRoundEvent.CoinsEarned = unit.BaseUnitRoundData.CoinsEarned;
            baseUnitRoundEvent.UnitScore =  unit.BaseUnitRoundData.UnitScore;
            
            return true;
        }

        /// <summary>
        /// Adds exit-round fields on top of the unit fields. It fails, after those fields are
        /// already set, when the player has no session progress tracker. The reward totals are read
        /// before ForceDumpUnitScore runs on the unit, and the ScoreManager figures after it.
        /// </summary>
        private static bool TrySetBaseExitRoundEvent(BaseUnit unit, BaseExitRoundEvent baseExitRoundEvent)
        {
            if (!TrySetBaseUnitRoundEvent(unit, baseExitRoundEvent))
                return false;

            var playerControllerServer = unit.PlayerController.ServerController;

            var playerSessionProgressTracker = playerControllerServer.PlayerScoreSessionProgressTracker;
            if (playerSessionProgressTracker == null)
                return false;
            var totalPlayerRewards = playerSessionProgressTracker.TotalRewards;

            ScoreManager.Instance.ForceDumpUnitScore(unit);

            var playersInRoundAmount = ServerPlayerManager.AllHumanPlayers.Count();
            // Bots are counted as all players minus humans, e.g. PlayerCount 12 with 4 humans
            // gives 8 bots.
            var botPlayersInRoundAmount = ServerPlayerManager.PlayerCount - playersInRoundAmount;

            baseExitRoundEvent.IsKicked = playerControllerServer.IsKicked;
            baseExitRoundEvent.BotsInRound = botPlayersInRoundAmount;
            baseExitRoundEvent.PlayersInRound = playersInRoundAmount;
            baseExitRoundEvent.TotalCoinsEarned = totalPlayerRewards.SoftCurrency;
            baseExitRoundEvent.TotalGemsEarned = totalPlayerRewards.HardCurrency;
            baseExitRoundEvent.RoundScore = (int)ScoreManager.Instance.GetPlayerRoundScore(playerControllerServer);
            baseExitRoundEvent.RoundPlayTime = (int)ScoreManager.Instance.GetPlayerAccumelatedPlayTime(playerControllerServer);
            baseExitRoundEvent.TotalDamage = (int)ScoreManager.Instance.GetPlayerTotalDamage(playerControllerServer);

            return true;
        }

        /// <summary>
        /// Unlike exit events, currency, stars and rank points come straight from the round-over
        /// result, and the rank is the one the caller looked up; score and damage still come from
        /// ScoreManager, truncated to int.
        /// </summary>
        private static bool TrySetBaseRoundEndEvent(BaseUnit unit, RoundOverPlayerResult roundOverPlayerResult, int roundRank, BaseEndRoundEvent baseEndRoundEvent)
        {
            if (!TrySetBaseUnitRoundEvent(unit, baseEndRoundEvent))
                return false;

            var playerControllerServer = unit.PlayerController.ServerController;

            baseEndRoundEvent.TotalCoinsEarned = roundOverPlayerResult.Cash;
            baseEndRoundEvent.TotalGemsEarned = roundOverPlayerResult.Gems;
            baseEndRoundEvent.TotalStarsEarned = roundOverPlayerResult.StarPoints;
            baseEndRoundEvent.TotalRankEarned = roundOverPlayerResult.RankPoints;
            baseEndRoundEvent.RoundRank = roundRank;
            baseEndRoundEvent.RoundScore = (int)ScoreManager.Instance.GetPlayerRoundScore(playerControllerServer);
            baseEndRoundEvent.TotalDamage = (int)ScoreManager.Instance.GetPlayerTotalDamage(playerControllerServer);

            return true;
        }

        /// <summary>
        /// Only CobraAbstractEvent instances get the event type stamped, and other events pass
        /// through unchanged. Events are queued in the manager until RoundOverResponseServer
        /// flushes them; no call in this class passes immediate.
        /// </summary>
        private static void LogEvent(AbstractAnalyticsEvent analyticsEvent, bool immediate = false)
        {
            var cobraAbstractEvent = analyticsEvent as CobraAbstractEvent;
            if (cobraAbstractEvent != null)
            {
                cobraAbstractEvent.EventType = _eventType.ToString();
            }

            if (immediate)
            {
                _analyticsManager.LogImmediateEvent(analyticsEvent);
            }
            else
            {
                _analyticsManager.LogEvent(analyticsEvent);
            }
        }

        /// <summary>
        /// Copies the session id, rank, arena, version, platform and UDID from the controller, then
        /// the coin and gem balances only when the meta state and its player data exist. Each
        /// missing input logs an error and returns, leaving the later fields unset, without telling
        /// the caller.
        /// </summary>
        private static void PopulateBaseCobraPlayerEventData(CobraAbstractPlayerEvent cobraAbstractPlayerEvent, PlayerControllerServer playerControllerServer)
        {
            if (cobraAbstractPlayerEvent == null)
            {
                Debug.LogError("Unable to PopulateBaseCobraPlayerEventData because CobraAbstractPlayerEvent is null");
                return;
            }

            if (playerControllerServer == null)
            {
                Debug.LogError("Unable to PopulateBaseCobraPlayerEventData because PlayerControllerServer is null");
                return;
            }

            cobraAbstractPlayerEvent.SessionID = playerControllerServer.ClientSessionId;
            cobraAbstractPlayerEvent.PlayerRank = playerControllerServer.PlayerRank;
            cobraAbstractPlayerEvent.CurrentArena = playerControllerServer.PlayerArena;
            cobraAbstractPlayerEvent.Version = playerControllerServer.ClientGameVersion;
            cobraAbstractPlayerEvent.ApplicationPlatform = playerControllerServer.ClientApplicationPlatform;
            cobraAbstractPlayerEvent.UDID = playerControllerServer.ClientUDID;

            if (playerControllerServer.PlayerMetaStateManager == null || playerControllerServer.PlayerMetaStateManager.PlayerData == null)
            {
                Debug.LogError("Unable to populate coins and gems balance, since PlayerMetaStateManager or PlayerMetaStateManager.PlayerData is null");
                return;
            }

            cobraAbstractPlayerEvent.CoinsBalance = playerControllerServer.PlayerMetaStateManager.PlayerData.Cash;
            cobraAbstractPlayerEvent.GemsBalance = playerControllerServer.PlayerMetaStateManager.PlayerData.Gems;
        }
    }
}
