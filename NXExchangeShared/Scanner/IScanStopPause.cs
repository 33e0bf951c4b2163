using SharedCS.Counters;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// Facility to potentially handle a stop or pause request from
    /// the user.
    /// </summary>
    public interface IScanStopPause
    {
        /// <summary>
        /// Will handle a stop or pause message
        /// </summary>        
        void HandleStoppedOrPaused();

        /// <summary>
        /// Returns if scanning is paused.
        /// </summary>
        bool IsPaused();
    }
}
