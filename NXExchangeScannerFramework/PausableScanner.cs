namespace NXExchangeScannerFramework
{
    using NXExchangeShared.StateModel;
    using SharedCS;
    using NXExchangeShared.Scanner;
    using System.Threading;

    /// <summary>
    /// This class provides the ability for a scanner to be stopped and paused
    /// </summary>
    public abstract class PausableScanner : BasicScanner
    {
        /// <summary>
        /// These three flags are read and written only under _lockObj, since Pause, Resume and Stop
        /// arrive from threads other than the one running the scan.
        /// </summary>
        private bool _paused;
        private bool _userStopped;
        private bool _throwExceptionOnPause;

        private object _lockObj = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="PausableScanner"/> class.
        /// </summary>
        /// <param name="stateChangeHandler">Handler for state change events</param>
        /// <param name="throwExceptionOnPaused">
        /// true if you want the scanner to throw an exception when it pauses.
        /// Main thread can then subscribe to being paused event, then call the join method
        /// on the thread running the scan
        /// rather than having to poll the pause flag
        /// </param>
        protected PausableScanner(IStateChangeHandler stateChangeHandler, bool throwExceptionOnPaused) : base(stateChangeHandler)
        {
            _throwExceptionOnPause = throwExceptionOnPaused;
        }

        /// <summary>
        /// Pause scan (syncrhonous).
        /// </summary>
        public override void Pause()
        {
            NXLogger.LogTrace("PauseableScanner.Pause");

            lock (_lockObj)
            {
                // Pausing runs inside the lock before the flag is set, so the scan thread cannot
                // see the pause until this hook has returned.
                Pausing();
                _paused = true;
                NXLogger.LogDebug("Pause flag set to true");
            }
        }

        /// <summary>
        /// Resume scan (synchronous)
        /// </summary>
        public override void Resume()
        {
            NXLogger.LogTrace("PauseableScanner.Resume");

            lock (_lockObj)
            {
                // Clearing the flag only lets the waiting loop exit on its next check, up to 200
                // ms later; a pending stop is left in place.
                _paused = false;
                NXLogger.LogDebug("Pause flag set to false");
            }
        }

        /// <summary>
        /// Stop scan (syncrhonous).
        /// </summary>
        public override void Stop()
        {
            // It's possible that there are multiple threads trying to accessing these member variables
            lock (_lockObj)
            {
                // Only sets the flag; the scan ends when it next calls
                // PauseOrThrowOnStoppedOrPaused, which throws UserStoppedException.
                _userStopped = true;
            }
        }
        /// <summary>
        /// Used by derived scanner to poll for pausing
        /// </summary>
        /// <returns></returns>
        protected bool HasUserPaused()
        {
            bool hasUserPaused = false;
            lock (_lockObj)
            {
                hasUserPaused = _paused;
            }
            return hasUserPaused;
        }

        /// <summary>
        /// Called as part of scan loop to see if user had stopped or paused.
        /// Will throw various exceptions
        /// Will also pause unless user had stopped
        /// </summary>
        protected void PauseOrThrowOnStoppedOrPaused()
        {
            NXLogger.LogTrace("PauseableScanner.PauseOrThrowOnStoppedOrPaused");

            bool stillPaused = true;
            bool hasBeenPaused = false;
            // Stays in this loop until unpaused; when exceptions on pause are off, this blocks the
            // scan thread while it is paused.
            while (stillPaused)
            {
                lock (_lockObj)
                {
                    // Stop is checked before pause on every pass, so stopping a paused scan ends
                    // it within one sleep interval.
                    if (_userStopped)
                    {
                        Stopped();
                        NXLogger.LogDebug("User stopped. About to throw exception.");
                        throw new UserStoppedException();
                    }
                    stillPaused = _paused;
                }

                if (stillPaused)
                {
                    NXLogger.LogDebug("Actually pausing");
                    hasBeenPaused = true;
                    // Paused is called on every pass, roughly every 200 ms while paused, so
                    // implementations should tolerate repeated calls.
                    Paused();
                    if (_throwExceptionOnPause)
                    {
                        NXLogger.LogDebug("User paused. About to throw exception.");
                        // Leaves without calling Resumed; the caller is expected to join the scan
                        // thread rather than resume it in place.
                        throw new UserPausedException();
                    }
                    else
                    {
                        // Wait a little then check back again and see if user has changed pause status
                        Thread.Sleep(200);
                    }
                }
            }
            // Resumed fires only if this call actually waited, not when the scan was never paused.
            if (hasBeenPaused)
            {
                // Was paused and not any longer
                Resumed();
            }
        }

        #region Scanner Specific Logic
        /// <summary>
        /// Called when initially pausing (but not yet paused)
        /// </summary>
        protected abstract void Pausing();
        /// <summary>
        /// Called when scanner has actually paused
        /// </summary>
        protected abstract void Paused();
        /// <summary>
        /// Called when resumed
        /// </summary>
        protected abstract void Resumed();
        /// <summary>
        /// Called when stopped
        /// </summary>
        protected abstract void Stopped();
        #endregion
    }
}
