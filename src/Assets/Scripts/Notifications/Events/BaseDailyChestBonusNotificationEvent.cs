/*
 * Shared logic for daily bonus chests. A subclass supplies only the chest name and event type, and
 * Resolve turns the remaining unlock time into at most one notification. The chest state is only
 * checked for validity and does not affect the result.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Types;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Notifications.Events
{
    public abstract class BaseDailyChestBonusNotificationEvent : BaseNotificationEvent
    {
        private readonly float _chestEarnUnlockIn;
        private readonly DailyChestStateType _dailyChestState;

        protected BaseDailyChestBonusNotificationEvent(DailyChestStateType dailyChestState, float chestEarnUnlockIn)
        {
            _dailyChestState = dailyChestState;
            _chestEarnUnlockIn = chestEarnUnlockIn;
        }

        [NotNull]
        protected abstract string ChestName { get; }

        public override List<NotificationData> Resolve()
        {
            var result = new List<NotificationData>();

            // Every known state falls through unchanged; only an unrecognised value logs a
            // warning, and the notification is still decided by the timer below.
            switch (_dailyChestState)
            {
                case DailyChestStateType.Available:
                    break;
                case DailyChestStateType.NeedMorePoints:
                    break;
                case DailyChestStateType.TimerRefresh:
                    break;
                default:
                    Debug.LogWarningFormat("Invalid _dailyChestState: {0}!", _dailyChestState);
                    break;
            }

            // For example, with 7200 seconds left, one notification is set two hours after
            // CreationTime. The title uses ChestName as given and the text uses it lower-cased. A
            // zero or negative time yields an empty list.
            if (_chestEarnUnlockIn > 0)
            {
                var text = NotificationManager.GetNotificationText(NotificationManager.NotificationTextKey.DailyChestReady);
                result.Add(new NotificationData(CreationTime.AddSeconds(_chestEarnUnlockIn),
                    string.Format(text.Title, ChestName),
                    string.Format(text.Text, ChestName.ToLower()), EventType, 3));
            }

            return result;
        }
    }
}
