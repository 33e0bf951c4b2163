using System;
using System.Globalization;

namespace SharedCS
{
    public static class DateTimeDisplayFormatter
    {
        /// <summary>
        /// The time as given, "yyyy-MM-dd HH:mm:ss", the same in every culture.
        /// </summary>
        public static string FormattedDateTime(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
