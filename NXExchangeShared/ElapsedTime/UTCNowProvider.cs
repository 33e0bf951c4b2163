/*
 * Supplies the current UTC time as DateTime ticks, counted in 100-nanosecond intervals.
 */
using System;

namespace NXExchangeShared.ElapsedTime
{
    public class UTCNowProvider : IUTCNowProvider
    {
        public long UTCNowTicks
        {
            get 
            {
                return DateTime.UtcNow.Ticks;
            }
        }
    }
}
