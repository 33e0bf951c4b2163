/*
 * Tracks how long a scan has run across pauses by storing two tick values through the persistence
 * interface. The first is the elapsed ticks built up so far. The second is the UTC tick count when
 * the current running stretch began, where zero means no stretch is running. StartNewScan and
 * ResumeScan set that start tick to now, and PauseScan folds the running stretch into the total.
 * ElapsedTimeSecs adds any live stretch when it is read but never writes it back.
 */
using SharedCS;

namespace NXExchangeShared.ElapsedTime
{
    public class ElapsedTimeManager: IElapsedTimeReader, IElapsedTimeWriter
    {
        IElapsedTimePersist _iElapsedTimePersist;
        IUTCNowProvider _iUTCNowProvider;

        public ElapsedTimeManager(IElapsedTimePersist iElapsedTimePersist, IUTCNowProvider iUTCNowProvider)
        {
            _iElapsedTimePersist = iElapsedTimePersist;
            _iUTCNowProvider = iUTCNowProvider;
        }

        public void StartNewScan()
        {
            NXLogger.LogTrace("ElapsedTimeManager.StartNewScan");
            // A fresh scan starts running at once with nothing built up, unlike Reset, which
            // leaves both values at zero and the scan stopped.
            _iElapsedTimePersist.WriteElapsedTime(0, _iUTCNowProvider.UTCNowTicks);
        }

        public void PauseScan()
        {
            NXLogger.LogTrace("ElapsedTimeManager.PauseScan");
            long etPriorToNow = 0, lastUpdateTicks = 0;
            _iElapsedTimePersist.ReadElapsedTime(out etPriorToNow, out lastUpdateTicks);
            if (lastUpdateTicks > 0) // zero means the scan is already paused
            {
                // For example, 50,000,000 ticks built up plus a stretch that began 20,000,000
                // ticks ago stores 70,000,000 ticks with a zero start, so a second pause adds
                // nothing.
                long et = etPriorToNow + (_iUTCNowProvider.UTCNowTicks - lastUpdateTicks);
                _iElapsedTimePersist.WriteElapsedTime(et, 0);
            }
        }

        public void ResumeScan()
        {
            NXLogger.LogTrace("ElapsedTimeManager.ResumeScan");
            long etPriorToNow = 0, lastUpdateTicks = 0;
            _iElapsedTimePersist.ReadElapsedTime(out etPriorToNow, out lastUpdateTicks);
            // Keeps the total and starts a new running stretch from now, whether or not a stretch
            // was already running.
            _iElapsedTimePersist.WriteElapsedTime(etPriorToNow, _iUTCNowProvider.UTCNowTicks);
        }

        public long ElapsedTimeSecs
        {
            get 
            {
                NXLogger.LogTrace("ElapsedTimeManager.ElapsedTimeSecs");
                long etPriorToNow = 0, lastUpdateTicks = 0;
                _iElapsedTimePersist.ReadElapsedTime(out etPriorToNow, out lastUpdateTicks);
                if (lastUpdateTicks == 0) // zero means the ticks stopped
                {
                    return TicksToSeconds(etPriorToNow);
                }                
                long et = etPriorToNow + (_iUTCNowProvider.UTCNowTicks - lastUpdateTicks);
                return TicksToSeconds(et);
            }
        }

        public void Reset()
        {
            NXLogger.LogTrace("ElapsedTimeManager.Reset");
            _iElapsedTimePersist.WriteElapsedTime(0, 0);
        }

        private long TicksToSeconds(long ticks)
        {
            NXLogger.LogTrace("ElapsedTimeManager.TicksToSeconds");
            // Integer division truncates: 79,999,999 ticks at 10,000,000 ticks per second gives 7
            // seconds.
            return ticks / System.TimeSpan.TicksPerSecond;
        }
    }
}
