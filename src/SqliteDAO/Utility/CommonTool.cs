using System;

namespace SqliteDAO.Utility
{
    /// <summary>
    /// Turns the time stamps that iOS databases keep into local times.
    /// </summary>
    public static class CommonTool
    {
        private static readonly DateTime _epoch2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 2001-01-01 UTC.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp2001(double timeStamp)
        {
            return _epoch2001.AddSeconds(timeStamp).ToLocalTime();
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp1970(double timeStamp)
        {
            return DateTime.UnixEpoch.AddSeconds(timeStamp).ToLocalTime();
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        public static DateTime TempGetDateTimeFromTimeStamp1970(double timeStamp)
        {
            return DateTime.UnixEpoch.AddMilliseconds(timeStamp).ToLocalTime();
        }
    }
}
