namespace SharedCS.Counters
{
    /// <summary>
    /// How a run ended; stored in reports as its number, so the values must never change.
    /// </summary>
    public enum ReportStatus
    {
        /// <summary>The state database's default before a status is set.</summary>
        NotStarted = -1,
        Unknown = 0,
        NotDefined = 1,
        Success = 2,
        UserAbort = 3,
        Error = 4,
        ExOnPremiseCredentialsFailure = 5,
        OX365CredentialsFailure = 6,
        NonTransientFatalException = 7
    }
}
