/*
 * Manages local push notifications on Android and iPhone. The static constructor registers the
 * daily reminder and fallback texts, hooks up notification callbacks and application pause,
 * cancels anything pending and starts loading server-provided texts. Each time the app pauses,
 * every scheduled notification is cancelled and rebuilt from the server's future notifications
 * plus each registered event, merging entries that fall close together. GetNotificationText serves
 * the events, preferring server texts over the fallback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Assets.Scripts.Analytics;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Notifications;
using Assets.Scripts.Notifications.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using MideRel.Utils;

public static class NotificationManager
{
    public enum NotificationTextKey
    {
        Return1,
        Return2,
        Return3,
        Return4,
        ArmyChestReady,
        ArmyChestUnlock,
        FreeChestReady,
        DailyChestReady
    }

    /// <summary>
    /// Entries whose trigger times differ by strictly less than this many minutes are merged into
    /// one.
    /// </summary>
    private const int NotificationMaxMinuteDeltaMerge = 5;

    /// <summary>
    /// Holds at most one event per EventType, because RegisterNotificationEvent replaces any
    /// earlier one.
    /// </summary>
    private static readonly List<BaseNotificationEvent> NotificationEvents;
    /// <summary>
    /// Keyed by the enum name as a string and null until the preload completes.
    /// </summary>
    private static Dictionary<string, NotificationText> _localNotifications;
    private static Dictionary<NotificationTextKey, NotificationText> _localNotificationFallback;

    static NotificationManager()
    {
        NotificationEvents = new List<BaseNotificationEvent>();
        // This registration happens on every platform, before the platform check below.
        RegisterNotificationEvent(new DailyReminderNotificationEvent());

        _localNotificationFallback = new Dictionary<NotificationTextKey, NotificationText>
        {
            {NotificationTextKey.Return1, new NotificationText{Title = "Come back!", Text = "The city needs your help!"}},
            {NotificationTextKey.Return2, new NotificationText{Title = "Come back!", Text = "Monsters are attacking the city!"}},
            {NotificationTextKey.Return3, new NotificationText{Title = "Come back!", Text = "Only you can save the city!"}},
            {NotificationTextKey.Return4, new NotificationText{Title = "Come back!", Text = "The city is on the brink of destruction!"}},
            {NotificationTextKey.ArmyChestReady, new NotificationText{Title = "{0} ready!", Text = "Your {0} chest is ready to open!"}},
            {NotificationTextKey.ArmyChestUnlock, new NotificationText{Title = "Oops!", Text = "You forgot to begin unlocking an army chest!"}},
            {NotificationTextKey.FreeChestReady, new NotificationText{Title = "Free chest!", Text = "You received a free chest!"}},
            {NotificationTextKey.DailyChestReady, new NotificationText{Title = "{0} ready!", Text = "New {0} is ready to open!"}},
        };

        // On other platforms setup stops here: no callbacks are hooked and server texts are never
        // loaded, so only the fallback texts are used.
        if (!IsActive) return;

        // Clear initialization listeners on scene change
        SceneManager.activeSceneChanged += OnSceneManagerActiveSceneChanged;

        // Notification setup
        UTNotifications.Manager.Instance.OnSendRegistrationId += OnSendRegistrationId;
        UTNotifications.Manager.Instance.OnNotificationClicked += OnNotificationClicked;

        UnityEngine.Debug.Log("Initializing NotificationManager");
        UTNotifications.Manager.Instance.Initialize(dontShowPendingNotificationOnInitialize: true);
        // Clears notifications left over from a previous session. They are rebuilt on the next
        // pause.
        UTNotifications.Manager.Instance.CancelAllNotifications();

        // Local notifications setup
        JBMonoHelper.HelperGameObject.ApplicationPause += OnApplicationPause;

        // The load completes asynchronously, and until then GetNotificationText falls back to the
        // built-in texts.
        PreloaderData.LoadData().Done(data =>
            {
                _localNotifications = data.LocalNotifications;
            });
    }

    public static string DeviceToken { get; private set; }

    public static event Action<string> OnInitialized;

    private static void OnSceneManagerActiveSceneChanged(Scene scene1, Scene scene2)
    {
        // Subscribers from the previous scene are dropped so they are not called after it is gone.
        OnInitialized = null;
    }

    /// <summary>
    /// The first access to any member runs the static constructor, which is what this empty call
    /// relies on.
    /// </summary>
    public static void Initialize()
    {
        // Triggers the static constructor
    }

    private static void OnSendRegistrationId(string providername, string registrationid)
    {
        UnityEngine.Debug.Log("Device token set to " + registrationid);
        DeviceToken = registrationid;
        // Subscribers are called once and then cleared. A listener added later must read
        // DeviceToken instead.
        OnInitialized.SafeInvoke(registrationid);
        OnInitialized = null;
    }

    private static void OnNotificationClicked(UTNotifications.ReceivedNotification receivedNotification)
    {
        ClientAnalyticsManager.SendNotificationClickedEvent(receivedNotification.id);
    }

    private static bool IsActive {
        get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; }
    }

    /// <summary>
    /// A past trigger time is rejected with a warning. The id combines the event type value with
    /// the entry's number, so entries from one event stay distinct.
    /// </summary>
    private static void ScheduleNotification(NotificationData notificationData)
    {
        if (DateTime.Now > notificationData.TriggerWhen)
        {
            UnityEngine.Debug.LogWarning("Attempted to register notification at the past!");
            return;
        }

        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            var data = new Dictionary<string,string>{{ "notification_group_summary", "Cobra" }};

            if (!string.IsNullOrEmpty(notificationData.ImageUrl) && Application.platform == RuntimePlatform.Android)
            {
                data.Add("image_url", notificationData.ImageUrl);
            }

            UTNotifications.Manager.Instance.ScheduleNotification(
                notificationData.TriggerWhen,
                notificationData.Title,
                notificationData.Text,
                (int)notificationData.EventType + notificationData.Number,
                data);
        }
    }

    /// <summary>
    /// A null event is ignored. Registering a second event of the same EventType replaces the
    /// first, e.g. a newer army chest state overwrites the old one.
    /// </summary>
    public static void RegisterNotificationEvent(BaseNotificationEvent notificationEvent)
    {
        if (notificationEvent == null)
        {
            UnityEngine.Debug.LogWarning("Attempted to register a null notification");
            return;
        }

        // Removes old notifications of the exact same type before adding the new one
        var old = NotificationEvents.FirstOrDefault(notification => notification.EventType == notificationEvent.EventType);

        if (old != null)
        {
            NotificationEvents.Remove(old);
        }

        NotificationEvents.Add(notificationEvent);
    }

    private static void OnApplicationPause(bool didPause)
    {
        // Only pausing rebuilds the schedule; resuming does nothing.
        if (!didPause) return;
        SetupLocalNotifications();
    }

    /// <summary>
    /// Server notifications are collected first, so client entries merge into them. For example, a
    /// server entry at 18:00 and a chest at 18:03 differ by 3 minutes, which is less than 5, so the
    /// chest text is appended to the server entry and only one notification fires, at 18:00. The
    /// first close match in list order wins.
    /// </summary>
    private static void SetupLocalNotifications()
    {
        if (!IsActive) return;

        UTNotifications.Manager.Instance.CancelAllNotifications();
        var notificationDatas = new List<NotificationData>();

        // Add notifications that came from the server

        if (MetaServerWrapper.LoginResponse != null && MetaServerWrapper.LoginResponse.FutureNotifications != null)
        {
            foreach (var futureNotification in MetaServerWrapper.LoginResponse.FutureNotifications)
            {
                notificationDatas.Add(futureNotification.AsNotificationData());
            }
        }

        // Add client side notifications

        foreach (var notificationEvent in NotificationEvents)
        {
            foreach (var notificationData in notificationEvent.Resolve())
            {
                if (notificationData == null) continue;

                var alreadyStoredClose = notificationDatas.FirstOrDefault(data => Mathf.Abs((float)(data.TriggerWhen - notificationData.TriggerWhen).TotalMinutes) < NotificationMaxMinuteDeltaMerge);

                if (alreadyStoredClose == null)
                {
                    notificationDatas.Add(notificationData);
                }
                else
                {
                    alreadyStoredClose.MergeNotifications(notificationData);
                }
            }
        }

        foreach (var notificationData in notificationDatas)
        {
            ScheduleNotification(notificationData);
        }
    }

    public static NotificationText GetNotificationText(NotificationTextKey key)
    {
        NotificationText notification;

        // The lookup tries server texts by key name first, then the fallback table. If both miss,
        // it logs an error and returns the default value.
        if (_localNotifications != null && _localNotifications.TryGetValue(key.ToString(), out notification))
            return notification;

        if(_localNotificationFallback.TryGetValue(key, out notification))
            return notification;

        UnityEngine.Debug.LogError("Couldn't find notification text for " + key);

        return default(NotificationText);
    }
}
