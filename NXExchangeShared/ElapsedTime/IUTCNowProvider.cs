namespace NXExchangeShared.ElapsedTime
{
    /// <summary>
    /// Represents an object that can provide the current time
    /// in UTC.
    /// </summary>
    public interface IUTCNowProvider
    {
        /// <summary>
        /// Retrieves the current time in UTC in system ticks.
        /// </summary>
        long UTCNowTicks { get; }
    }
}
