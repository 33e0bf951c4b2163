using SharedCS.Counters;

namespace NXExchangeShared.StateModel
{
    /// <summary>
    /// Represents a state change handler.
    /// </summary>
    public interface IStateChangeHandler
    {
        /// <summary>
        /// Implements behaviour for connected not activated state.
        /// </summary>
        void ConnectedNotActivated();

        /// <summary>
        /// Implements behaviour for activating state
        /// </summary>
        void Activating();

        /// <summary>
        /// Implements behaviour for mailboxes found state.
        /// </summary>
        void MailboxesFound();

        /// <summary>
        /// Implements behaviour for scanning state.
        /// </summary>
        void Scanning();

        /// <summary>
        /// Implements behaviour for mailbox being scanned state.
        /// </summary>
        /// <param name="currentMailboxBeingScanned0based">Current mailbox being scanned</param>
        /// <param name="totalMailboxes">Total mailboxes</param>
        /// <param name="showRecoveredSpace">show recovered space</param>
        /// <param name="recoveredSpace">Recovered space</param>
        void MailboxBeingScanned(int currentMailboxBeingScanned0based, 
                                 int totalMailboxes,
                                 bool showRecoveredSpace,
                                 ulong recoveredSpace);

        /// <summary>
        /// Implements behaviour for pausing state
        /// </summary>
        /// <param name="currentMailboxBeingScanned0based">Current mailbox being scanned</param>
        /// <param name="totalMailboxes">Total mailboxes</param>
        /// <param name="showRecoveredSpace">show recovered space</param>
        /// <param name="recoveredSpace">Recovered space</param>
        void Pausing(int currentMailboxBeingScanned0based, 
                     int totalMailboxes, 
                     bool showRecoveredSpace, 
                     ulong recoveredSpace);

        /// <summary>
        /// Implements behaviour for paused state
        /// </summary>
        /// <param name="currentMailboxBeingScanned0based">Current mailbox being scanned</param>
        /// <param name="totalMailboxes">Total mailboxes</param>
        /// <param name="showRecoveredSpace">show recovered space</param>
        /// <param name="recoveredSpace">Recovered space</param>
        void Paused(int currentMailboxBeingScanned0based, 
                    int totalMailboxes, 
                    bool showRecoveredSpace, 
                    ulong recoveredSpace);

        /// <summary>
        /// Implements behaviour for resuming state
        /// </summary>
        void Resume();

        /// <summary>
        /// Implements behaviour for finishing state
        /// </summary>
        void Finishing();

        /// <summary>
        /// Implements behaviour for finished state
        /// </summary>
        /// <param name="enumReportStatus">The connection status while scanning</param>
        /// <param name="totalAccounts">Total accounts in list</param>
        /// <param name="recoveredSpace">The recovered space in MB</param>
        /// <param name="noMailboxesProcessed">No mailboxes processed</param>
        /// <param name="noMailboxesImpersonated">No mailboxes impersonated</param>
        /// <param name="DBUpdated">true if DB was updated at any point</param>
        void Finished(ReportStatus enumReportStatus,
                      int totalAccounts,
                      ulong recoveredSpace,
                      bool noMailboxesProcessed, 
                      bool noMailboxesImpersonated,
                      bool DBUpdated);

        /// <summary>
        /// Implements behaviour for finished state when there is no scanning terminal line summary.
        /// This is called when there are no scanning errors such as no accounts were available or all no accounts scanned.
        /// </summary>
        void Finished();

        /// <summary>
        /// Implements behaviour for quitting the app when finished state reached.
        /// </summary>
        void QuitAppWhenFinished();
    }
}
