using System;
using System.Linq;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Notifications;
using Assets.Scripts.Notifications.Events;
using Assets.Scripts.Utils;
using UnityEngine;
using UTNotifications;
using Xunit;

namespace Cobra.Tests
{
    // Push registration, the local reminders scheduled when the app goes to the background, notification
    // clicks, and the top bar's badges.
    public class NotificationTests : LobbyTest
    {
        private const int DailyReminder = 100;

        private static ReceivedNotification[] Scheduled => Manager.Instance.ScheduledNotifications.Select(n => n.Value).ToArray();

        private static object Reminder(int secondsFromNow, string text, int number) =>
            new { SecondsFromNow = secondsFromNow, Title = "Come back!", Text = text, EventType = DailyReminder, Number = number };

        // On pause the server's reminders from the login are scheduled with the game's own daily reminders (come
        // back in 1, 2, 3 and 7 days); a click on one is sent to analytics.
        [Fact]
        public void PausingSchedulesTheLoginsAndTheDailyRemindersAndAClickIsSentToAnalytics()
        {
            MetaServer.FutureNotifications.Add(Reminder(43200, "The city needs you tonight!", 5));
            Launch();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");

            EngineLoop.Pause(true);
            var reminder = Scheduled.Single(n => n.id == DailyReminder + 5);
            Assert.Equal("The city needs you tonight!", reminder.text);
            Assert.Equal("Cobra", reminder.userData["notification_group_summary"]);
            var daily = Manager.Instance.ScheduledNotifications.Where(n => n.Value.id > DailyReminder && n.Value.id < DailyReminder + 5).OrderBy(n => n.Value.id).ToArray();
            Assert.Equal(new[] { 1, 2, 3, 7 }, daily.Select(n => (int)Math.Round((n.Key - DateTime.Now).TotalDays)));
            Assert.Equal("The city needs your help!", daily[0].Value.text);

            Assert.True(Manager.Instance.TestClickNotification(DailyReminder + 5));
            RunUntil(() => Analytics.EventNamesAt("track").Contains("Notification_Click"), "the click event");
            var click = Analytics.EventsAt("track").Single(e => (string)e["event"] == "Notification_Click")["properties"];
            Assert.Equal(DailyReminder + 5, (int)click["NotificationId"]);
        }

        // A reminder in the past is dropped; a chest reminder within 5 minutes of another merges into it; each pause
        // schedules the set again instead of adding to it.
        [Fact]
        public void PastRemindersAreDroppedAndCloseOnesMerge()
        {
            MetaServer.FutureNotifications.Add(Reminder(-60, "Too late", 5));
            MetaServer.FutureNotifications.Add(Reminder(3660, "Monsters are attacking the city!", 6));
            Launch();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");
            NotificationManager.RegisterNotificationEvent(new FreeChestNotificationEvent(0, 3600));

            EngineLoop.Pause(true);
            EngineLoop.Pause(false);
            EngineLoop.Pause(true);

            Assert.DoesNotContain(Scheduled, n => n.text == "Too late");
            Assert.Equal("Monsters are attacking the city!\nYou received a free chest!", Scheduled.Single(n => n.id == DailyReminder + 6).text);
            Assert.Equal("You received a free chest!", Scheduled.Single(n => n.id == 3).text);
            Assert.Equal(2 + 4, Scheduled.Length); // with the four daily reminders
        }
    
        // A chest whose unlock started gets its chest-ready reminder, due when the meta server said it unlocks.
        [Fact]
        public void UnlockingAnArmyChestSchedulesItsReadyReminder()
        {
            MetaServer.StartingArmyChests = new[] { "Rare" };
            EnterLobby();
            var chest = MonoSingleton<ArmyChestButtonRow>.instance[0];
            Field<UnityEngine.UI.Button>(chest, "_chestButton").onClick.Invoke();
            RunUntil(() => PopupTitle == "Begin unlocking chest?", "the unlock popup");
            PressConfirm();
            RunUntil(() => chest.IsBeingUnlocked, "the chest unlocking");

            EngineLoop.Pause(true);
            var ready = Manager.Instance.ScheduledNotifications.Single(n => n.Value.id == (int)NotificationEventType.ArmyChest + 2);
            Assert.Equal("Rare ready!", ready.Value.title);
            Assert.InRange((ready.Key - DateTime.Now).TotalSeconds, 8 * 3600 - 60, 8 * 3600);
        }

        // The top bar's badges start hidden at lobby entry; once the lobby counts (here after an upgrade in the
        // armory) the waiting free chest lights the chest badge (an icon), and each side's upgrade badge counts that
        // side's abilities with the cards and coins for an upgrade.
        [Fact]
        public void TheTopBarBadgesStartHiddenAndShowTheWaitingChestAndTheUpgradesPerSide()
        {
            EnterLobby();
            var badges = MonoSingleton<MetaTopBarNotificationManager>.instance;
            var all = new[] { "_monsterUprgadesNotification", "_monsterNewNotification", "_armyUprgadesNotification", "_armyNewNotification", "_chestsNotification" };
            Assert.All(all, badge => Assert.False(Badge(badges, badge).gameObject.activeSelf));

            var upgrade = OpenPrimaryAbilityRow()[0];
            Field<UnityEngine.UI.Button>(upgrade, "_upgradeButton").onClick.Invoke();
            PressButton(UpgradeAbilityPopup.Instance, "UpgradeButton");
            RunUntil(() => Badge(badges, "_armyUprgadesNotification").gameObject.activeSelf, "the upgrade badge");

            Assert.True(Field<GameObject>(Badge(badges, "_chestsNotification"), "_notificationIcon").activeSelf);
            var monsters = MetaServerWrapper.LoginResponse.Items.Count(i => DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(i.Id).UnitType.IsMonsterUnitType());
            Assert.Equal((MetaServerWrapper.LoginResponse.Items.Length - monsters - 1).ToString(), Field<TMPro.TextMeshProUGUI>(Badge(badges, "_armyUprgadesNotification"), "_notificationNumber").text);
            Assert.Equal(monsters.ToString(), Field<TMPro.TextMeshProUGUI>(Badge(badges, "_monsterUprgadesNotification"), "_notificationNumber").text);
            Assert.False(Badge(badges, "_armyNewNotification").gameObject.activeSelf);
        }

        private static NotificationUI Badge(MetaTopBarNotificationManager badges, string field) => Field<NotificationUI>(badges, field);
    }
}
