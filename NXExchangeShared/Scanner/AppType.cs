namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// Tells the scanner and the optimiser apart, so that shared visitors and handlers can vary
    /// their behaviour.
    /// </summary>
    public enum AppType
    {
        /// <summary>
        /// Exchange Email Scanner
        /// </summary>
        ScanApp = 1,

        /// <summary>
        /// Exchange Email Optimiser
        /// </summary>
        OptimiserApp = 2
    }
}
