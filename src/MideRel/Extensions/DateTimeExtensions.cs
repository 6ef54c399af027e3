using System;

namespace MideRel.Extensions
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // Whole seconds since the Unix epoch (a local time is taken as local and converted to UTC first).
        public static int GetPosixTimestamp(this DateTime dateTime)
        {
            DateTime utcDateTime = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
            return (int)Math.Floor((utcDateTime - UnixEpoch).TotalSeconds);
        }
    }
}
