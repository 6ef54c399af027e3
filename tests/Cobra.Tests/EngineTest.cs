using System;
using System.Collections;
using System.Reflection;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Analytics;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Utils;
using MideRel.Configuration.Data;
using MideRel.InfraClient.Logging;
using Managers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cobra.Tests
{
    // Base of the tests: a fresh engine for each test, and a way to build scene objects as a scene file would
    // (serialized fields set before Awake).
    public abstract class EngineTest
    {
        protected EngineTest()
        {
            EngineLoop.Reset();
            EngineLoop.LogToConsole = false;
            FreshGameStatics();
        }

        // What a new process of the game starts with where the game keeps it in statics that outlive the engine's reset:
        // the settings read again from their asset, no meta login, the game server's analytics not set up yet, no scene load
        // or return to the preloader under way, the bots' monster list not yet gathered, no client log shipping (the last
        // one's sources unhooked, so its queue of reports doesn't hold up the next launch's), no server log shipping (the
        // last one's log listener unhooked).
        protected static void FreshGameStatics()
        {
            typeof(ConfigurationSettings).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(StaticConfigurationManager).TypeInitializer.Invoke(null, null);
            MetaServerWrapper.LoginResponse = null;
            typeof(PlayerMetaStateClientManager).GetProperty(nameof(PlayerMetaStateClientManager.ClientInstance)).SetValue(null, null);
            typeof(ServerAnalyticsManager).GetField("_analyticsManager", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(HeatmapManager).GetProperty(nameof(HeatmapManager.Instance)).SetValue(null, null);
            ((IDictionary)typeof(SceneUtil).GetField("PendingLoads", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            typeof(AiTools).GetField("_bakeTime", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1f);
            foreach (var flag in new[] { "_isReturningToPreloader", "_isLoadingGame" })
                typeof(Scenes).GetField(flag, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            var logging = typeof(InfraClientLoggingManager).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic);
            if (logging.GetValue(null) is InfraClientLoggingManager oldLogging)
                ((InfraLoggingService)typeof(InfraClientLoggingManager).GetField("_service", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(oldLogging)).UnregisterAllLogSources();
            logging.SetValue(null, null);
            // the billing not set up yet (the login sets it up with the store's products as a fresh store answers them)
            var statics = BindingFlags.Static | BindingFlags.NonPublic;
            typeof(StoreManager).GetField("_billingManager", statics).SetValue(null, new MideRel.Billing.BillingManager());
            typeof(StoreManager).GetProperty(nameof(StoreManager.IsBillingEngineSuccessfullyInitialized)).SetValue(null, false);
            foreach (var name in new[] { "_transactionIdToProcessTransactionResponsesDictionary", "_baseStorePackageDatas", "_inprogressIAPTransactionDatas" })
            {
                var kept = typeof(StoreManager).GetField(name, statics).GetValue(null);
                (kept as IDictionary)?.Clear();
                (kept as IList)?.Clear();
            }
            var serverLogs = typeof(SQSLogSender).GetField("_isInit", BindingFlags.Static | BindingFlags.NonPublic);
            if ((bool)serverLogs.GetValue(null))
                Application.logMessageReceived -= (Application.LogCallback)Delegate.CreateDelegate(typeof(Application.LogCallback),
                    typeof(SQSLogSender).GetMethod("ApplicationOnLogMessageReceived", BindingFlags.Static | BindingFlags.NonPublic));
            serverLogs.SetValue(null, false);
        }

        // Adds T to an inactive object, sets its serialized fields by name, then wakes it.
        protected static T SceneObject<T>(string name, params (string field, object value)[] fields) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var component = go.AddComponent<T>();
            foreach (var (field, value) in fields)
                SetField(component, field, value);
            go.SetActive(true);
            return component;
        }

        protected static void SetField(object target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info == null) continue;
                info.SetValue(target, value);
                return;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
