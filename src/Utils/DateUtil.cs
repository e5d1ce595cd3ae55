/*
 * Converts a DateTime to whole seconds since the Unix epoch.
 */
using System;

namespace BravaTra.Droid.Utils
{
    public class DateUtil
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static long ToUnixTime(DateTime date)
        {
            // Local times are shifted to UTC first, and the cast truncates, so 1.9 seconds after
            // the epoch gives 1.
            return (long)(date.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
