namespace NXActiveDirectory
{
    /// <summary>
    /// A mailbox's state in the account list (stored as its number; a new row holds 0). The eight
    /// report names have values of their own; each state the scanner sets is an alias of the report
    /// name it is reported as. Only Processing and NoState mean "not finished", so the scanner's
    /// final states all differ from them.
    /// </summary>
    public enum MailboxStatus
    {
        NotProcessed = 0,
        Completed = 1,
        PartialCancelled = 2,
        ErrorNoImpersonationRights = 3,
        ErrorDoesNotExist = 4,
        ErrorUnsupportedExchangeLocation = 5,
        ErrorOther = 6,
        PartialOther = 7,

        // Not scanned yet: the list inserts NoState, the scanner looks for Unprocessed.
        NoState = NotProcessed,
        Unprocessed = NotProcessed,

        // Being scanned; a run stopped by the user is reported while its mailbox is in this state.
        Processing = PartialCancelled,

        // Scanned to the end.
        Success = Completed,

        // No right to impersonate the mailbox.
        ImpersonationFailed = ErrorNoImpersonationRights,
        AccessNotGrantedForMailbox = ErrorNoImpersonationRights,

        MailboxOrFoldersNotFound = ErrorDoesNotExist,

        // The mailbox's store can't be reached from this server.
        MailboxStoreUnavailable = ErrorUnsupportedExchangeLocation,

        // Failed before any of its items were worked on.
        Aborted = ErrorOther,
        AccessIssueForMailboxOrFolder = ErrorOther,

        // Failed while its items were being worked on.
        Skipped = PartialOther,
        ScanFatalException = PartialOther
    }
}
