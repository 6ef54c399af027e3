using System;

namespace Assets.Scripts.Utils
{
    // Unix time, kept in step with the server: SetUnixDateTime takes the server's current time, and UnixDateTimeNow
    // then runs on from it by the local clock.
    public static class DateTimeUtil
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static TimeSpan _serverTimeOffset = TimeSpan.Zero;

        public static DateTime UnixDateTimeNow
        {
            get { return DateTime.UtcNow + _serverTimeOffset; }
        }

        public static DateTime FromUnixTimestamp(this long unixTimestamp)
        {
            return UnixEpoch.AddSeconds(unixTimestamp);
        }

        public static void SetUnixDateTime(DateTime serverDateTime)
        {
            DateTime serverUtc = serverDateTime.Kind == DateTimeKind.Local ? serverDateTime.ToUniversalTime() : serverDateTime;
            _serverTimeOffset = serverUtc - DateTime.UtcNow;
        }
    }
}
