// Plain stand-in for the UTNotifications asset's Manager (no device push/notification service here): it initializes,
// keeps scheduled local notifications in memory (ScheduledNotifications) and cancels them. It gives no push
// registration id (device token) unless a test sets one with Manager.TestSetRegistrationId; a test "clicks" a
// scheduled notification with TestClickNotification.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UTNotifications
{
    public class ReceivedNotification
    {
        public ReceivedNotification(string title, string text, int id, IDictionary<string, string> userData)
        {
            this.title = title;
            this.text = text;
            this.id = id;
            this.userData = userData;
        }

        public readonly string title;
        public readonly string text;
        public readonly int id;
        public readonly IDictionary<string, string> userData;
    }

    public class Manager
    {
        public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);
        public delegate void OnNotificationClickedHandler(ReceivedNotification notification);

        private static Manager _instance;
        private static string _testProvider, _testRegistrationId;
        private readonly List<KeyValuePair<DateTime, ReceivedNotification>> _scheduled = new List<KeyValuePair<DateTime, ReceivedNotification>>();

        public static Manager Instance => _instance ??= new Manager();

        public event OnSendRegistrationIdHandler OnSendRegistrationId;
        public event OnNotificationClickedHandler OnNotificationClicked;

        public bool Initialized { get; private set; }
        public IReadOnlyList<KeyValuePair<DateTime, ReceivedNotification>> ScheduledNotifications => _scheduled;

        public bool Initialize(bool dontShowPendingNotificationOnInitialize = false)
        {
            Initialized = true;
            SendRegistrationId();
            return true;
        }

        public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null)
        {
            CancelNotification(id);
            _scheduled.Add(new KeyValuePair<DateTime, ReceivedNotification>(triggerDateTime, new ReceivedNotification(title, text, id, userData)));
        }

        public void CancelNotification(int id)
        {
            _scheduled.RemoveAll(n => n.Value.id == id);
        }

        public void CancelAllNotifications()
        {
            _scheduled.Clear();
        }

        public static void TestSetRegistrationId(string providerName, string registrationId)
        {
            _testProvider = providerName;
            _testRegistrationId = registrationId;
            if (_instance != null && _instance.Initialized) _instance.SendRegistrationId();
        }

        public bool TestClickNotification(int id)
        {
            var notification = _scheduled.FirstOrDefault(n => n.Value.id == id).Value;
            if (notification == null) return false;
            OnNotificationClicked?.Invoke(notification);
            return true;
        }

        public static void TestReset()
        {
            _instance = null;
            _testProvider = _testRegistrationId = null;
        }

        private void SendRegistrationId()
        {
            if (_testRegistrationId != null) OnSendRegistrationId?.Invoke(_testProvider, _testRegistrationId);
        }
    }
}
