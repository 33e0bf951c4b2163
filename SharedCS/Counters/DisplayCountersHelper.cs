using System;
using System.Globalization;

namespace SharedCS.Counters
{
    public static class DisplayCountersHelper
    {
        public static double RoundTo2Decimals(double value)
        {
            return Math.Round(value, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Two decimals with a dot, e.g. "4.77", the same in every culture.
        /// </summary>
        public static string ConvertDoubleToString(double value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
