namespace NXExchangeScannerFramework
{
    using System;
    using NXExchangeShared.StateModel;

    /// <summary>
    /// Base for scanners run through IScanProcessBase; subclasses supply DoWork and Finished.
    /// </summary>
    public abstract class BasicScanner : IScanProcessBase
    {
        /// <summary>
        /// Handles state changes (eg DB version notification)
        /// </summary>
        protected IStateChangeHandler _iStateChangeHandler;

        /// <summary>
        /// Does scan work but if user pauses or stops this throws exceptions
        /// </summary>
        public abstract void DoWork();

        /// <summary>
        /// Initializes a new instance of the <see cref="BasicScanner"/> class.
        /// <param name="stateChangeHandler">Handler for state change events</param>
        /// </summary>
        protected BasicScanner(IStateChangeHandler stateChangeHandler)
        {
            // Kept for derived scanners, which raise state changes such as DB version
            // notifications.
            _iStateChangeHandler = stateChangeHandler;
        }

        /// <summary>
        /// Pause scan (syncrhonous).
        /// </summary>
        public virtual void Pause()
        {
        }
        /// <summary>
        /// Resume scan (synchronous)
        /// </summary>
        public virtual void Resume()
        {
        }
        /// <summary>
        /// Mark scan as stopped.
        /// Scan is not actually stopped by this method, as this is more efficient than spawning a new thread.
        /// Instead, the user should wait until Finished is called, or preferably wait until the calling
        /// thread detects an external state (eg IsRunning), and then carry out the rest of the cleanup
        /// (eg show form)
        /// </summary>
        public virtual void Stop()
        {
        }

        /// <summary>
        /// Called at end of scan (aka in finally block)
        /// </summary>
        /// <param name="reportDBLocation">The report db location.</param>
        /// <param name="versionNumber">The version number.</param>
        /// <param name="ex">The ex.</param>
        /// <param name="reportGenerationError">if set to <c>true</c> [report generation error].</param>
        public abstract void Finished(string reportDBLocation, string versionNumber, Exception ex, out bool reportGenerationError);
    }
}
