namespace Assets.Scripts.Notifications
{
    // The title and text of a local notification (NotificationManager's built-in texts and PreloaderData.LocalNotifications).
    public class NotificationText
    {
        public string Title { get; set; }
        public string Text { get; set; }
    }
}
