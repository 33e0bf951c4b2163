namespace NXExchangeShared.ElapsedTime
{
    /// <summary>
    /// Represents an elapsed time writer for total, start-over and resume scans
    /// </summary>
    public interface IElapsedTimeWriter
    {
        /// <summary>
        /// Start a new scan.
        /// Reset start time base to now and start.
        /// </summary>
        void StartNewScan();

        /// <summary>
        /// Pauses a scan.
        /// Pushes the current scan time to the pause time list.
        /// </summary>
        void PauseScan();

        /// <summary>
        /// Resumes a paused scan.
        /// Reset resume time base to now and start.
        /// Start accumulating elapsed resume time for total time.
        /// </summary>
        void ResumeScan();

        /// <summary>
        /// Reset internal tickcounters.
        /// </summary>
        void Reset();
    }
}
