/*
 * Implements every scan state callback as an empty method, so the scanner can report progress,
 * pausing and completion while nothing reacts; SvcThreadWorker passes a new instance as the
 * scanner's state handler.
 */
using NXExchangeShared.StateModel;

namespace BellaLixService
{
    class SvcStateChangeHandlerStub : IStateChangeHandler
    {
        /// <summary>
        /// Discards the final report status, account count and recovered space of a completed scan.
        /// </summary>
        public void Finished(SharedCS.Counters.ReportStatus enumReportStatus, int totalAccounts, ulong recoveredSpace, bool noMailboxesProcessed, bool noMailboxesImpersonated, bool DBUpdated)
        {   
        }

        public void Finished()
        {
        }

        public void Finishing()
        {                    
        }

        public void MailboxesFound()
        {                
        }

        public void Scanning()
        {
        }

        /// <summary>
        /// Pausing, Paused and MailboxBeingScanned all drop the zero-based mailbox index and totals
        /// they receive.
        /// </summary>
        public void Pausing(int currentMailboxBeingScanned0based, int totalMailboxes, bool showRecoveredSpace, ulong recoveredSpace)
        {
        }

        public void Paused(int currentMailboxBeingScanned0based, int totalMailboxes, bool showRecoveredSpace, ulong recoveredSpace)
        {            
        }

        public void Resume()
        {                    
        }

        public void QuitAppWhenFinished()
        {
        }

        public void MailboxBeingScanned(int currentMailboxBeingScanned0based, int totalMailboxes, bool showRecoveredSpace, ulong recoveredSpace)
        {
        }

        public void ConnectedNotActivated()
        {            
        }

        public void Activating()
        {
        }
    }
}
