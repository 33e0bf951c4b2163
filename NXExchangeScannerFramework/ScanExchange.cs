/****************************************************************************\
**
**  ScanExchange.cs
**
**      Scanning for Exchange files implementation
**
\****************************************************************************/
using System;
using System.Collections.Generic;
using SharedCS;
using NXExchangeShared;
using NXExchangeShared.Scanner;
using SharedCS.Counters;
using NXExchangeShared.ExchangeService;
using NXExchangeShared.StateModel;
using NXActiveDirectory;
using NXExchangeShared.Credentials;

namespace NXExchangeScannerFramework
{
    /// <summary>
    /// Scans every account in the user account list through one Exchange service connection, one
    /// mailbox at a time, and can resume a stopped run. DoWork drives the account loop and records
    /// how the run ended in _enumScanFinishState. Finished then reads that state to decide whether
    /// to pause the elapsed-time clock and whether to write the report. The instance is passed as
    /// `this` to ItemsIterator and to each item's Accept, so those collaborators can reach the
    /// pause and stop checkpoints below.
    /// </summary>
    public class ScanExchange : PausableScanner, IScanStopPause
    {
        private ICredentialsModel _iCredentialsModel;
        private IReadOnlyCredentials _iReportedCredentials;
        private IUserAccountList _iUserAccountsList;
        /// <summary>
        /// May be null. When it is set, GenerateReportAndResetState uses it to rebuild the account
        /// list after a report has been saved.
        /// </summary>
        private IAccountListInitialiser _iAccountListInitialiser;
        private IScanStateCountersBase _scanStateCounters;
        /// <summary>
        /// Snapshot of the account list's processed count. DoWork refreshes it on each pass of the
        /// mailbox loop, and it is reported by Pausing, Paused and the final Finished notification.
        /// </summary>
        private int _numMailboxesProcessed;
        /// <summary>
        /// Written only by DoWork. Finished and CreateReport read it to choose the elapsed-time
        /// handling, whether a report is made, and the report status.
        /// </summary>
        private ScanFinishState _enumScanFinishState;
        private INXItemVisitor _visitor;
        /// <summary>
        /// A non-empty list means a mailbox's item scan was under way. DoWork uses this to detect a
        /// resumed run, and its error handlers use it to choose between Aborted and Skipped.
        /// </summary>
        private IItemIdList _itemIdList;
        /// <summary>
        /// Checked once at the start of DoWork. When it is set, the run goes straight to the
        /// user-abort report path.
        /// </summary>
        private IUserAbortGenerateReportFlag _userAbortGenerateReport;
        /// <summary>
        /// Passed unchanged to each ItemsIterator that ScanMailbox creates.
        /// </summary>
        private Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition[] _customPropertyDefs;
        /// <summary>
        /// May be null. GenerateReportRecord writes settings rows only when this is non-null.
        /// </summary>
        private SharedCS.Settings.ISettingsValuesImmutable _settings;
        /// <summary>
        /// May be null. File-type and selected-extension rows are written only when this is
        /// non-null.
        /// </summary>
        private SharedCS.FileTypes.IFileTypesValuesImmutable _filetypes;
        /// <summary>
        /// Drives the run clock: StartNewScan on a fresh run, ResumeScan on a continued one,
        /// PauseScan in Finished, and Reset after a saved report.
        /// </summary>
        private NXExchangeShared.ElapsedTime.IElapsedTimeWriter _iElapsedTimeWriter;
        /// <summary>
        /// Read only in GenerateReportRecord, where it supplies the report's running time in
        /// seconds.
        /// </summary>
        private NXExchangeShared.ElapsedTime.IElapsedTimeReader _iElapsedTimeReader;

        /// <summary>
        /// Only stores the dependencies, without checking them. throwExceptionOnPause goes to the
        /// PausableScanner base, which owns the pause and stop behaviour.
        /// </summary>
        public ScanExchange( IStateChangeHandler stateChangeHandler, ICredentialsModel iCredentialsModel, IReadOnlyCredentials iReportedCredentials,
                             IUserAccountList iUserAccountsList, IAccountListInitialiser iAccountListInitialiser, INXItemVisitor visitor, IItemIdList itemIdList,
                             IScanStateCountersBase scanStateCounters, IUserAbortGenerateReportFlag userAbortGenerateReport, bool throwExceptionOnPause,
                             Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition[] customPropertyDefs, 
                             SharedCS.Settings.ISettingsValuesImmutable settingsCache,
                             SharedCS.FileTypes.IFileTypesValuesImmutable fileTypesCache,
                             NXExchangeShared.ElapsedTime.IElapsedTimeWriter iElapsedTimeWriter,
                             NXExchangeShared.ElapsedTime.IElapsedTimeReader iElapsedTimeReader)            
           : base(stateChangeHandler, throwExceptionOnPause)
        {
            this._iCredentialsModel = iCredentialsModel;
            this._iReportedCredentials = iReportedCredentials;
            this._iUserAccountsList = iUserAccountsList; 
            this._visitor = visitor;
            this._itemIdList = itemIdList;
            this._scanStateCounters = scanStateCounters;
            this._userAbortGenerateReport = userAbortGenerateReport;
            this._iAccountListInitialiser = iAccountListInitialiser;
            this._customPropertyDefs = customPropertyDefs;
            this._settings = settingsCache;
            this._filetypes = fileTypesCache;
            this._iElapsedTimeWriter = iElapsedTimeWriter;
            this._iElapsedTimeReader = iElapsedTimeReader;
        }

        /// <summary>
        /// Decides whether this run is fresh, continuing or already complete, and sets up the
        /// counters and clock to match. It then loops over the unprocessed accounts, impersonating
        /// and scanning each one. Every way out of the run ends in a catch block that sets
        /// _enumScanFinishState. Only NXPowerLiteFatalException is rethrown to the caller.
        /// </summary>
        public override void DoWork()
        {
            this._iStateChangeHandler.Scanning();
            IContextInfo context = new ContextInfo();
            IUserAccount account = null;
            // Reset on each run. The loop reloads it from the account list before it is used.
            this._numMailboxesProcessed = 0;
            // This is the default outcome. The outer catch blocks overwrite it.
            this._enumScanFinishState = ScanFinishState.FinishedNormally;
            try
            {
                int scanAccountsCount = this._iUserAccountsList.NumAccounts;
                int scanAccountsProcessed = this._iUserAccountsList.NumAccountsProcessed;

                // A non-empty id list means a previous run stopped partway through a mailbox's
                // item pass.
                bool anyItemIds = !this._itemIdList.IsEmpty();  // true if there are any Ids in the list. 
                IUserAccount firstUnprocessedAccount = this._iUserAccountsList.GetFirstUnprocessedAccount();
                // An account left in Processing means the previous run stopped during that
                // mailbox's initial scan.
                bool isAccountProcessing = (firstUnprocessedAccount != null && (firstUnprocessedAccount.EnumStatus == MailboxStatus.Processing));
                // Example: 5 accounts, 0 processed, no item ids and no account in Processing gives
                // a fresh run. If any one of these conditions fails, the run is not fresh.
                bool isFresh = ((scanAccountsCount > 0) && (scanAccountsProcessed == 0) && !anyItemIds && !isAccountProcessing);
                //
                // The last condition is to check a resumed scan run, that the process was stopped in the middle of a mailbox scan.
                //
                bool isContinuing = anyItemIds ||                                                   // if anyItemIds, we were in a scan 
                                    ((scanAccountsCount > 0) && (scanAccountsProcessed < scanAccountsCount) // have more accounts to scan
                                    && !isFresh);                                                      // and it didn't go through the above fresh check.
                                    
                // isFresh and isContinuing can never both be true, because a continuing run either
                // has item ids (which rule out fresh) or requires !isFresh. Example: 5 of 5
                // processed with no ids is completed and not continuing, and 0 accounts sets none
                // of the three flags. The loop still runs in every case.
                bool isCompleted = ((scanAccountsCount > 0) && (scanAccountsCount == scanAccountsProcessed));
                // Checked before any counter or clock change. The throw is caught by the outer
                // UserStoppedException handler, which marks the run StoppedByUserAbort so that
                // Finished still generates a report.
                if (this._userAbortGenerateReport.UserAbortGenerateReport)
                {
                    NXLogger.LogInfo("User aborted run. Throwing UserStoppedException to generate report.");
                    throw new UserStoppedException();
                }

                if (isFresh)
                {
                    //
                    // new scan, pass the current time.
                    //
                    this._scanStateCounters.Start(new NowProvider());
                    NXLogger.LogInfo("Starting a new Scan.");
                    // The clock is started anew here. The continuing branch calls ResumeScan
                    // instead.
                    this._iElapsedTimeWriter.StartNewScan();
                }
                // This branch runs only for a resumed run. A completed run falls through to the
                // loop, which ends at once because no unprocessed account remains.
                if(isContinuing)
                {
                    NXLogger.LogInfo("Continuing a previous Scan.");

                    //
                    // assuming normal scan shutdown, if the status is "Processing" for the first unprocessed account, then we know it was stopped in the middle of scanning.
                    // if it wasn't normal scan shutdown, the stopped in the middle mailbox would have its status defaulted back to "Unprocessed"
                    // and properly stopped in the middle of a mailbox scan is not processing of items.
                    //

                    if (isAccountProcessing && !anyItemIds)    // check if the mailbox was stopped in the middle of doing initial account scan.
                    {
                        MailboxResult result = new MailboxResult();
                        result.Status = MailboxStatus.Success;
                        this._iUserAccountsList.MoveNext(MailboxStatus.Processing, result); // moves the mailbox on from the processing state.
                    }
                    // if the account were stopped in the middle of scanning Items, we are going to check it and property pick it up later.
                    this._iElapsedTimeWriter.ResumeScan();
                    
                }
                // This only logs. A completed previous run is not reset here; that reset happens
                // when Finished saves its report.
                if(isCompleted)
                {
                    NXLogger.LogInfo("Previous scan completed.");
                }
                
                // One service object serves the whole run. Each account only changes its
                // impersonation, and a credentials refresh updates the same instance.
                INXExchangeService iNXExchangeService = new NXExchangeService();
                iNXExchangeService.SetProperties(this._iReportedCredentials.EwsUrl, this._iCredentialsModel.ExchangeCredentials);

                // Each pass takes the first unprocessed account, scans it, and then calls MoveNext
                // with that mailbox's result. The loop ends when no account is returned.
                do
                {
                    // A new result is created for each mailbox. ScanMailbox or the catch blocks
                    // below set its Status before MoveNext records it.
                    MailboxResult result = new MailboxResult();
                    // Pause checkpoint placed outside the inner try. Anything it throws goes
                    // straight to the outer handlers instead of being treated as a mailbox
                    // failure.
                    PauseOrThrowOnStoppedOrPaused();

                    account = this._iUserAccountsList.GetFirstUnprocessedAccount();
                    context.CurrentUserAccount = account;

                    try
                    {
                        // Refreshed on every pass so that progress and pause notifications show
                        // the current count.
                        this._numMailboxesProcessed = this._iUserAccountsList.NumAccountsProcessed;   // Find number processed
                        HandleStoppedOrPaused();

                        // Progress notification sent before the end-of-list check, so the final
                        // count is reported as well.
                        this._iStateChangeHandler.MailboxBeingScanned(this._numMailboxesProcessed,
                                                                        this._iUserAccountsList.NumAccounts,
                                                                        false, 0);

                        // The normal exit: no account is left and the processed count equals the
                        // total.
                        if ((account == null) && (this._numMailboxesProcessed == this._iUserAccountsList.NumAccounts))
                        {
                            // All accounts done; quit loop.
                            break;
                        }
                        else if (account == null)
                        {
                            // This point should never be reached.
                            NXLogger.LogInfo(String.Format("Bounds error accessing of user accounts list! "));
                            // Leaves the loop when the list has no account but its counts
                            // disagree. This case is logged, not thrown.
                            break;
                        }

                        // Impersonate the account.
                        //
                        NXLogger.LogInfo("Impersonating " + account.UserPrincipalName);
                        // Every later service call for this mailbox runs as this account.
                        iNXExchangeService.SetImpersonation(account);

                        //
                        //  if we are resuming, and this mailbox already had scan the initial items,
                        // we do not want to scan for initial mailbox scan again.
                        //
                        ScanMailbox(result, iNXExchangeService, context);
                    }
                    catch (NXPowerLiteFatalException ex)
                    {
                        // Do not catch here, but handle in this routine's outter enclosing catch exception.
                        NXLogger.LogInfo("Handling NXPowerLiteFatalException");
                        // Rethrown without setting a mailbox result. The outer handler marks the
                        // run fatal and flags the account list.
                        throw;
                    }
                    catch (NXExchangeServiceRunRequiresAttentionException ex)
                    {
                        //
                        // Regenerate OAuth2 token, asking user to approve. Block until this is processed.
                        //
                        NXLogger.LogInfo("Handling NXExchangeServiceStopRunException");

                        //
                        // Before we regenerate OAuth2 token, we need to pause the run and blocked until resumed.
                        //
                        this.Pause();
                        // The run is paused and this thread blocks at the checkpoint until the
                        // user resumes. The credentials are then reloaded into the same service
                        // instance, and the loop continues to MoveNext.
                        try
                        {
                            // Blocks while paused. If the user stops or pauses instead of
                            // resuming, it throws one of the user action exceptions.
                            this.PauseOrThrowOnStoppedOrPaused();
                            // Reloads the EWS URL and credentials, which may have been replaced
                            // while the run was paused.
                            iNXExchangeService.SetProperties(this._iReportedCredentials.EwsUrl, this._iCredentialsModel.ExchangeCredentials);
                        }
                        catch (NXUserActionExceptionBase)
                        {
                            // The original exception is thrown in place of the user action one.
                            // The outer handler then ends the run as StoppedToResumeLater.
                            throw ex;
                        }
                    }
                    catch (UserStoppedException ex)
                    {
                        NXLogger.LogInfo("Handling UserStoppedException");
                        // Rethrown so that the outer handler records StoppedByUserAbort, without a
                        // mailbox result for this account.
                        throw;
                    }
                    catch (UserPausedException ex)
                    {
                        NXLogger.LogInfo("Handling UserPausedException");
                        // Rethrown so that the outer handler records StoppedToResumeLater and the
                        // account keeps its current state for the next run.
                        throw;
                    }
                    catch (ArgumentException ex)
                    {
                        // This handler sets a status but not ErrorText, unlike the general handler
                        // below.
                        string msg = string.Format("Problem with the following argument when scanning mailbox: {0}", ex.ParamName);
                        NXLogger.LogException(ex, false, msg, context.ToString());

                        // An empty id list means the initial mailbox scan never finished, so the
                        // mailbox is Aborted. Otherwise the item pass was cut short, and the
                        // mailbox is Skipped.
                        if (this._itemIdList.IsEmpty())
                        {
                            //
                            // We could not not complete the first scan mailbox
                            //
                            result.Status = MailboxStatus.Aborted;
                        }
                        else
                        {
                            //
                            // We may have putting the Item Id list - but not get a chance to go through and report the items.
                            // May have alot of items due to that, so lets just skip it.  
                            result.Status = MailboxStatus.Skipped;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is logged with the current context and does not stop
                        // the run. The loop goes on to the next account.
                        string msg = string.Format("An error occurred scanning account '{0}'.  Moving onto next account. ", account.UserPrincipalName);
                        NXLogger.LogException(ex, false, msg, context.ToString());

                        // Uses the same Aborted or Skipped choice as the ArgumentException
                        // handler, based on whether item ids had been stored.
                        if (this._itemIdList.IsEmpty())
                        {
                            //
                            // We could not not complete the first scan mailbox
                            //
                            result.Status = MailboxStatus.Aborted;
                        }
                        else
                        {
                            //
                            // We may have putting the Item Id list - but not get a chance to go through and report the items.
                            // May have alot of items due to that, so lets just skip it.  
                            result.Status = MailboxStatus.Skipped;
                        }

                        // Only this general handler stores the exception message in the mailbox
                        // result.
                        result.ErrorText = ex.Message;
                    }

                    // Reached after a success and after each handled failure, so a failing mailbox
                    // is recorded and does not stop the loop. Rethrown exceptions skip this call.
                    this._iUserAccountsList.MoveNext(MailboxStatus.Processing, result);
                }
                while (account != null);

                // Clears the account from the context so that later log entries do not name it.
                context.CurrentUserAccount = null;

                // We're finishing normal whether we pass or not, as we may want to create a report even still.
                this._enumScanFinishState = ScanFinishState.FinishedNormally;
            }
            catch (NXPowerLiteFatalException ex)
            {
                // Logged first, so that the next line's GetLastMessage call can pass this message
                // to the event log.
                NXLogger.LogFatal(ex.GetType().FullName + ": " + ex.Message);
                NXEventLogger.LogStopFatal(NXLogger.GetLastMessage());                
                
                // Yes, fatal exception. Carry on and generate a report as we may still have a database.
                // Regardless of this, we should still have created a fresh report, so don't mind if it doesn't exist.
                // We should still allow the exception to be rethrown as well, for standard crash handling, so we can add it to the counters.
                this._enumScanFinishState = ScanFinishState.FatalException;
                // The account list is flagged only if a mailbox was being scanned when the fatal
                // error happened.
                if (account != null)
                {
                    this._iUserAccountsList.SetScanFatalException();         
                }
                // Rethrown after the finish state is set, so that Finished can still build a
                // report that carries the fatal status.
                throw;
            }
            catch (UserStoppedException)
            {
                NXLogger.LogInfo("Handling UserStoppedException");
                // Finished will create a report with the UserAbort status, and it skips pausing
                // the elapsed-time clock.
                this._enumScanFinishState = ScanFinishState.StoppedByUserAbort;
            }
            catch (UserPausedException)
            {
                NXLogger.LogInfo("Handling UserPausedException");
                // Finished skips the report for this state, so the account list, item ids and
                // counters are kept for the next run.
                this._enumScanFinishState = ScanFinishState.StoppedToResumeLater;
            }
            catch (NXExchangeServiceRunRequiresAttentionException ex)
            {                
                NXLogger.LogInfo("Handling NXExchangeServiceStopRunException");
                // This ends the same way as a user pause: no report is made and the state is kept
                // for resuming.
                this._enumScanFinishState = ScanFinishState.StoppedToResumeLater;
            }
            catch (Exception ex)
            {
                string msg = "An error occurred just before the scanning of accounts began.";
                // Catches errors from the setup code above, such as building the service. The
                // exception is not rethrown.
                NXLogger.LogException(ex, false, msg, context.ToString());
                // Reported as a failed scan, not a finished one.
                this._enumScanFinishState = ScanFinishState.FatalException;
            }
        }

        /// <summary>
        /// Runs the initial item discovery only when no item ids are stored yet. It then visits
        /// each item from the iterator, one at a time, until CurrentItem returns null. Exceptions
        /// are left to the handlers in DoWork. The result becomes Success only if nothing else has
        /// changed its status from Unprocessed.
        /// </summary>
        private void ScanMailbox(MailboxResult result, INXExchangeService iService, IContextInfo context)
        {
            // The ScanMailbox method is called from within a catch-all handler,
            // so no need for try/catch here.

            DateTime scanBeginTime = DateTime.Now;

            //
            // Bring back a list of mailbox items, including contacts, to iterate over, along with a count so we can split into batches.
            //
            ItemsIterator iterateItems = new ItemsIterator(iService, this, this._itemIdList, this._customPropertyDefs);

            // Skipped on resume, so the iterator continues from the ids that are already stored
            // and does not rediscover them.
            if (this._itemIdList.IsEmpty())
            {
                // 
                // If the mailbox had not started been scanned at all, even the first initial scan.
                // we start the initial scan set of Ids from the InBox,  post incremental scans happens by detecting changes by ids
                // after the initial scan.
                //
                iterateItems.ScanMailboxForItems(result, context, scanBeginTime);
            }

            // Checked after the initial scan, which may change the account's status.
            IUserAccount firstUnprocessedAccount = this._iUserAccountsList.GetFirstUnprocessedAccount();

            if ((firstUnprocessedAccount != null) && firstUnprocessedAccount.EnumStatus != MailboxStatus.Processing)
            {
                // Reset this status back to processing to continue on from where we left off.
                // Very unlikely to get reached except in case of a forced exit
                
                MailboxResult unresolved = new MailboxResult();
                unresolved.Status = MailboxStatus.Processing;
                // Sets the first unprocessed account back to Processing, so that a restart takes
                // the resume path in DoWork.
                this._iUserAccountsList.MoveNext(MailboxStatus.Unprocessed, unresolved);
            }

            // Report the folders that couldn't be scanned.

            if (0 < iterateItems.NumFoldersThrewException)
            {
                // Example: if 3 of 40 folders threw exceptions, this logs "3 of 40 folders
                // couldn't be scanned." The mailbox still counts as scanned.
                NXLogger.LogInfo(String.Format("{0} of {1} folders couldn't be scanned.", iterateItems.NumFoldersThrewException, iterateItems.NumTotalFolders));
            }

            // Clears the folder name left over from the initial scan, so that log entries from the
            // item pass do not name it.
            context.CurrentFolderName = null;

            // Start processing ExchangeItem objects.
            INXItem iNXItem = null;

            // Each pass reads the current item, visits it, and advances the iterator. A null item
            // ends the loop, including when the id list was empty from the start.
            do
            {
                try
                {
                    iNXItem = iterateItems.CurrentItem();
                }
                catch (NXExchangeServiceRunRequiresAttentionException)
                {
                    // A credentials problem here does not refresh the token as DoWork does. The
                    // run is paused and will resume later.
                    NXLogger.LogInfo("Credentials error detected - pausing");
                    throw new UserPausedException();
                }

                if (iNXItem != null)
                {
                    // Per-item checkpoint, so a pause or stop takes effect between items.
                    HandleStoppedOrPaused();
                    context.CurrentItemId = iNXItem.Id;
                    // Commit is reached only if Accept and MoveNext both return normally. Counter
                    // updates for an item that throws are left uncommitted.
                    using (ScanStateCountersTransactionWrapper counterTransaction = new ScanStateCountersTransactionWrapper(this._scanStateCounters))
                    {
                        iNXItem.Accept(this._visitor, iService, counterTransaction, this, context);
                        iterateItems.MoveNext();
                        counterTransaction.Commit();
                    }
                }
            }               
            while (iNXItem != null); 
            // Clears the item id so that it does not show in the context of later log entries.
            context.CurrentItemId = null;

            // Any status already set during the scan is kept. Only Unprocessed is turned into
            // Success.
            if (result.Status == MailboxStatus.Unprocessed)
            {
                // Mailbox success
                result.Status = MailboxStatus.Success;
            }
        }

        /// <summary>
        /// The effect depends on the finish state. FinishedNormally pauses the clock and writes the
        /// report. StoppedByUserAbort writes the report without pausing the clock.
        /// StoppedToResumeLater pauses the clock only. FatalException does both.
        /// reportGenerationError is true only when a report was attempted but not saved.
        /// </summary>
        public override void Finished(String reportDBLocation, 
                                       String versionNumber, 
                                       Exception ex,
                                      out bool reportGenerationError)
        {           
            reportGenerationError = false;
            // Skipped for a user abort, because a saved report resets the clock anyway.
            if( this._enumScanFinishState != ScanFinishState.StoppedByUserAbort)
            {
                //
                //  We can only Pause the scan, if not aborting, or not stopping it to resume later.
                //
                this._iElapsedTimeWriter.PauseScan();
            }
            //
            // If we're shutting down on a resume later, we've already created a report and shouldn't create a duplicate report,
            // nor extinguish relevant settings like userabort.
            //
            if (ScanFinishState.StoppedToResumeLater != _enumScanFinishState)
            {
                // The rest of the method runs only when the run will not be resumed.
                NXLogger.LogInfo("Generating report...");

                if (ex != null)
                {
                    // Logs an exception handed in by the caller before the report is built. The
                    // same exception also feeds the report status in CreateReport.
                    NXLogger.LogException(ex, false, "Unhandled exception on Scanner background thread. Exception message: ", String.Empty);
                }
                
                //
                // Generate Report.
                //
                bool notNullDB = false;
                // Defaults used if the report is not saved. GenerateReportAndResetState overwrites
                // them through its out parameters.
                ReportStatus reportStatus = ReportStatus.NotDefined;
                ulong totalReduction = 0;
                bool noMailboxesProcessed = false;
                bool noMailboxesImpersonated = false;
                bool commitReportTransaction = false;                
                
                //
                // Use a trans scope within which the database operations are enlisted.
                //
                using (System.Transactions.TransactionScope scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, new TimeSpan(0, 10, 0)))
                {                    
                    // Enlists the shared SQLite connection in the ambient transaction, so its
                    // writes commit or roll back with this scope. The scope has a ten-minute
                    // timeout.
                    if(System.Transactions.Transaction.Current != null)
                    {
                        System.Data.SQLite.SQLiteConnection connection = NXExchangeShared.SQLiteDB.Connection.GetConnection();
                        connection.EnlistTransaction(System.Transactions.Transaction.Current); 
                    }

                    // A single call both saves the report and resets scan state, so both happen
                    // inside the same transaction.
                    commitReportTransaction = GenerateReportAndResetState(reportDBLocation, 
                                                                     versionNumber,                                                                 
                                                                     ex, 
                                                                     out totalReduction, 
                                                                     out reportStatus, 
                                                                     out noMailboxesProcessed, 
                                                                     out noMailboxesImpersonated);
                    // Complete is called only after a successful save. Otherwise the scope is
                    // disposed without Complete, and the enlisted work is rolled back.
                    if(commitReportTransaction)
                    {
                        scope.Complete();
                    }
                    else
                    {
                        // The caller is told that the report failed. No Finished notification is
                        // sent in that case.
                        reportGenerationError = true;
                    }
                }
                // Logged whether or not the report was saved.
                NXLogger.LogDebug("Cleared scan state counters and reset status for accounts.");

                if (commitReportTransaction)
                {
                    // The UI is notified only after a committed report. The values come from the
                    // counters read before they were cleared.
                    this._iStateChangeHandler.Finished(
                        reportStatus,
                        this._numMailboxesProcessed,
                        totalReduction,
                        noMailboxesProcessed,
                        noMailboxesImpersonated,
                        /* report is saved */ true);
                }
            }
        }
        
        /// <summary>
        /// Writes the report first, and only if it saves reads the status, the total reduction and
        /// the mailbox outcomes. It then clears the account list, item ids, clock and counters. The
        /// reads must come before the resets, because the resets erase the values being read. It
        /// returns whether the report was saved, and Finished uses that to decide whether to
        /// commit.
        /// </summary>
        private bool GenerateReportAndResetState(
            String reportDBLocation, 
            String versionNumber,  
            Exception ex,
            out ulong totalReduction,
            out ReportStatus status,
            out bool noMailboxesProcessed,
            out bool noMailboxesImpersonated)
        {
            totalReduction = 0;
            status = ReportStatus.NotDefined;
            // CreateReport also sets the counter status and end time, which the reads below depend
            // on.
            bool reportSaved = CreateReport(reportDBLocation, versionNumber, ex);
            bool processed = false;
            bool noMailboxImpersonated = false;

            // If the save fails, nothing is reset, so the data stays available for another
            // attempt.
            if (reportSaved)
            {
                // The status was set by CreateReport from the finish state.
                status = this._scanStateCounters.Status;                
                this._scanStateCounters.TotalReduction(out totalReduction);
                GetStateOfProcessedMailboxes(this._iUserAccountsList, out processed, out noMailboxImpersonated);

                // From here on, all persisted scan state is cleared so the next run starts fresh.
                this._iUserAccountsList.ResetStatusForAccounts(); // Now that report has been created in either case, clear account list.                
                this._itemIdList.Reset();
                this._iElapsedTimeWriter.Reset();
                this._scanStateCounters.Clear();

                if (this._iAccountListInitialiser != null)
                {
                    List<string> errorSeekingEmails = new List<string>();
                    // The list is created here and is not read again after this call.
                    this._iAccountListInitialiser.InitialiseAccountList(errorSeekingEmails);
                }
            }
            noMailboxesProcessed = processed;
            noMailboxesImpersonated = noMailboxImpersonated;
            //
            // Tell the caller it is save to commit.
            //
            return reportSaved;
        }

        //
        // Define implementations for Pausable base class, using it as a stop/pausable sample.
        // At the time of writing there's no specific requirement to do any additional work
        // within Pausing() nor Stopping(), Paused(), Stopped() or Resumed().
        //
        protected override void Pausing() {
            // Progress is taken from the last snapshot made by the DoWork loop, not read again
            // from the account list.
            this._iStateChangeHandler.Pausing(
                this._numMailboxesProcessed,
                this._iUserAccountsList.NumAccounts,
                false,  0);
        }

        /// <summary>
        /// Sends the same progress values as Pausing.
        /// </summary>
        protected override void Paused() {
            this._iStateChangeHandler.Paused(
                this._numMailboxesProcessed,
                this._iUserAccountsList.NumAccounts,
                false, 0);
        }

        protected override void Resumed() {
            this._iStateChangeHandler.Resume();
        }

        /// <summary>
        /// Left empty: nothing needs doing when the scan stops.
        /// </summary>
        protected override void Stopped() {
        }

        /// <summary>
        /// Reports whether no account reached Success and whether every account has
        /// ImpersonationFailed. Example: statuses [ImpersonationFailed, Success] give false for
        /// both flags. [ImpersonationFailed, ImpersonationFailed] give true for both. An empty list
        /// gives true for both, and null entries are ignored.
        /// </summary>
        private void GetStateOfProcessedMailboxes(IUserAccountList iUserAccountsList, out bool noMailboxesProcessed, out bool noMailboxesImpersonated)
        {
            // Both flags start true, and a single matching account turns each one off for good.
            bool allMailboxesNotProcessed = true;
            bool allMailboxesNotImpersonated = true;

            List<IUserAccount> accounts = this._iUserAccountsList.AllAccounts();

            foreach(IUserAccount account in accounts)
            {
                if(account != null)
                {
                    // Any status other than ImpersonationFailed means at least one mailbox was
                    // impersonated.
                    if(allMailboxesNotImpersonated && account.EnumStatus != MailboxStatus.ImpersonationFailed)
                    {
                        allMailboxesNotImpersonated = false;
                    }

                    // Only Success counts as processed. Skipped and Aborted mailboxes do not.
                    if(allMailboxesNotProcessed && account.EnumStatus == MailboxStatus.Success)
                    {
                        allMailboxesNotProcessed = false;
                    }
                }
            }

            noMailboxesProcessed = allMailboxesNotProcessed;
            noMailboxesImpersonated = allMailboxesNotImpersonated;
        }
        
        /// <summary>
        /// Sets the counter status from the finish state, stamps the end time and saves the report
        /// record. It then logs a per-type size summary and per-item-type counts. It returns
        /// whether the record was saved, whether or not the logging succeeds.
        /// </summary>
        private bool CreateReport(String reportDBLocation,
                                  String versionNumber,
                                  Exception ex)
        {
            bool reportSaved = false;

            // A user abort sets UserAbort whatever exception the caller passed.
            if (ScanFinishState.StoppedByUserAbort == this._enumScanFinishState)
            {
                this._scanStateCounters.Status = ReportStatus.UserAbort;                
            }
            else
            {
                if (ScanFinishState.FatalException == this._enumScanFinishState)
                {
                    // A fatal state with no exception, or with some other exception type, maps to
                    // UnknownFatalException and so to ReportStatus.Error.
                    bool isNxPowerliteFatalException = ex is NXPowerLiteFatalException;
                    NXPowerLiteFatalException.FatalExceptionType exType = isNxPowerliteFatalException ? 
                                                                        ((NXPowerLiteFatalException)ex).FatalExepctionType : NXPowerLiteFatalException.FatalExceptionType.UnknownFatalException;
                    this._scanStateCounters.Status = ConvertToReportStatus(exType);
                }
                else
                {
                    // Both FinishedNormally and StoppedToResumeLater land here. Finished only
                    // calls this for FinishedNormally, though.
                    this._scanStateCounters.Status = ReportStatus.Success;
                }
            }
            
            // This must run before GenerateReportRecord, which reads EndTime for the report's
            // completed date.
            this._scanStateCounters.End(new NowProvider());

            // The save happens before the summary logging below, so the logging does not affect
            // what is stored.
            reportSaved = GenerateReportRecord(reportDBLocation, 
                                                versionNumber, 
                                                this._visitor.ApplicationType, 
                                                this._scanStateCounters,
                                                this._iReportedCredentials,
                                                this._iUserAccountsList,
                                                this._settings,
                                                this._filetypes);

            // The per-type lines below read this dictionary with fixed keys: PDF, PowerPoint,
            // Word, Excel, JPEG, TIFF and ZIP.
            IDictionary<String, ITypeCounter> nonSupportTypes = this._scanStateCounters.NotSelectedTypes;
            // The before size adds the selected and not-selected bytes for the type, and only
            // reclaimed bytes come off the after size. Example: 30 MB selected plus 10 MB not
            // selected with 5 MB reclaimed gives 40 MB before and 35 MB after.
            ulong pdfTotalBeforeSize = this._scanStateCounters.PDFCount.TotalFileSize + nonSupportTypes["PDF"].TotalFileSize;
            ulong pdfTotalReclaimed = this._scanStateCounters.PDFCount.Reclaimed;
            ulong pdfTotalAfterSize = pdfTotalBeforeSize - pdfTotalReclaimed;

            NXLogger.LogInfo(String.Format("{0, -18},Num of files={1, 10}, Before Size={2, 10} MB, AfterSize={3, 10} MB, Reclaimed={4, 10} MB",
                "PDF",
                this._scanStateCounters.PDFCount.TotalFileCount,
                b2MBstr(pdfTotalBeforeSize),
                b2MBstr(pdfTotalAfterSize),
                b2MBstr(pdfTotalReclaimed)));

            // Uses the same before, reclaimed and after calculation as PDF, for PowerPoint.
            ulong pptTotalBeforeSize = this._scanStateCounters.PowerPointCount.TotalFileSize + nonSupportTypes["PowerPoint"].TotalFileSize;
            ulong pptTotalReclaimed = this._scanStateCounters.PowerPointCount.Reclaimed;
            ulong pptTotalAfterSize = pptTotalBeforeSize - pptTotalReclaimed;

            NXLogger.LogInfo(String.Format("{0, -18},Num of files={1, 10}, Before Size={2, 10} MB, AfterSize={3, 10} MB, Reclaimed={4, 10} MB",
                "PowerPoint",
                this._scanStateCounters.PowerPointCount.TotalFileCount,
                b2MBstr(pptTotalBeforeSize),
                b2MBstr(pptTotalAfterSize),
                b2MBstr(pptTotalReclaimed)));

            // Uses the same calculation for Word.
            ulong wordTotalBeforeSize = this._scanStateCounters.WordCount.TotalFileSize + nonSupportTypes["Word"].TotalFileSize;
            ulong wordTotalReclaimed = this._scanStateCounters.WordCount.Reclaimed;
            ulong wordTotalAfterSize = wordTotalBeforeSize - wordTotalReclaimed;

            NXLogger.LogInfo(String.Format("{0, -18},Num of files={1, 10}, Before Size={2, 10} MB, AfterSize={3, 10} MB, Reclaimed={4, 10} MB",
                "Word",
                this._scanStateCounters.WordCount.TotalFileCount,
                b2MBstr(wordTotalBeforeSize),
                b2MBstr(wordTotalAfterSize),
                b2MBstr(wordTotalReclaimed)));

            // Uses the same calculation for Excel.
            ulong excelTotalBeforeSize = this._scanStateCounters.ExcelCount.TotalFileSize + nonSupportTypes["Excel"].TotalFileSize;
            ulong excelTotalReclaimed = this._scanStateCounters.ExcelCount.Reclaimed;
            ulong excelTotalAfterSize = excelTotalBeforeSize - excelTotalReclaimed;

            NXLogger.LogInfo(String.Format("{0, -18},Num of files={1, 10}, Before Size={2, 10} MB, AfterSize={3, 10} MB, Reclaimed={4, 10} MB",
                "Excel",
                this._scanStateCounters.ExcelCount.TotalFileCount,
                b2MBstr(excelTotalBeforeSize),
                b2MBstr(excelTotalAfterSize),
                b2MBstr(excelTotalReclaimed)));

            // Uses the same calculation for JPEG.
            ulong jpegTotalBeforeSize = this._scanStateCounters.JPEGCount.TotalFileSize + nonSupportTypes["JPEG"].TotalFileSize;
            ulong jpegTotalReclaimed = this._scanStateCounters.JPEGCount.Reclaimed;
            ulong jpegAfterSize = jpegTotalBeforeSize - jpegTotalReclaimed;

            NXLogger.LogInfo(String.Format("{0, -18},Num of files={1, 10}, Before Size={2, 10} MB, AfterSize={3, 10} MB, Reclaimed={4, 10} MB",
                "JPEG",
                this._scanStateCounters.JPEGCount.TotalFileCount,
                b2MBstr(jpegTotalBeforeSize),
                b2MBstr(jpegAfterSize),
                b2MBstr(jpegTotalReclaimed)));

            // Uses the same calculation for TIFF.
            ulong tiffTotalBeforeSize = this._scanStateCounters.TIFFCount.TotalFileSize + nonSupportTypes["TIFF"].TotalFileSize;
            ulong tiffTotalReclaimed = this._scanStateCounters.TIFFCount.Reclaimed;
            ulong tiffAfterSize = tiffTotalBeforeSize - tiffTotalReclaimed;

            NXLogger.LogInfo(String.Format("{0, -18},Num of files={1, 10}, Before Size={2, 10} MB, AfterSize={3, 10} MB, Reclaimed={4, 10} MB",
                "TIFF",
                this._scanStateCounters.TIFFCount.TotalFileCount,
                b2MBstr(tiffTotalBeforeSize),
                b2MBstr(tiffAfterSize),
                b2MBstr(tiffTotalReclaimed)));

            // Uses the same calculation for ZIP. The log label is "Zip", but the dictionary key is
            // "ZIP".
            ulong zipTotalBeforeSize = this._scanStateCounters.ZipCount.TotalFileSize + nonSupportTypes["ZIP"].TotalFileSize;
            ulong zipTotalReclaimed = this._scanStateCounters.ZipCount.Reclaimed;
            ulong zipAfterSize = zipTotalBeforeSize - zipTotalReclaimed;

            NXLogger.LogInfo(String.Format("{0, -18},Num of files={1, 10}, Before Size={2, 10} MB, AfterSize={3, 10} MB, Reclaimed={4, 10} MB", 
                            "Zip", 
                            this._scanStateCounters.ZipCount.TotalFileCount,
                            b2MBstr(zipTotalBeforeSize),
                            b2MBstr(zipAfterSize),
                            b2MBstr(zipTotalReclaimed)));

            // Unlike the per-type lines, the supported total does not add not-selected sizes. Its
            // reclaimed amount comes from TotalReduction, the same value the report's total
            // reduction uses.
            long totalSupportedTypesCount = this._scanStateCounters.SupportedCount.TotalFileCount;
            ulong totalSupportBeforeSize = this._scanStateCounters.SupportedCount.TotalFileSize;
            ulong totalSupportReclaimed = 0;

            this._scanStateCounters.TotalReduction(out totalSupportReclaimed);

            ulong totalSupportAfterSize = totalSupportBeforeSize - totalSupportReclaimed;

            NXLogger.LogInfo(String.Format("{0, -18},Num of files={1, 10}, Before Size={2, 10} MB, AfterSize={3, 10} MB, Reclaimed={4, 10} MB",
                "TotalSupported",
                totalSupportedTypesCount,
                b2MBstr(totalSupportBeforeSize),
                b2MBstr(totalSupportAfterSize),
                b2MBstr(totalSupportReclaimed)));
            // Unsupported files are logged with their count and size only, since no reduction
            // applies to them.
            NXLogger.LogInfo(String.Format("Unsupported:\tNum of files={0}, Size={1} MB", this._scanStateCounters.UnsupportedCount.TotalFileCount, b2MBstr(this._scanStateCounters.UnsupportedCount.TotalFileSize)));
            // Logs the grand totals across all file kinds.
            NXLogger.LogInfo(String.Format("Data:\tTotal number of file={0}, Size={1} MB", this._scanStateCounters.TotalCount.TotalFileCount, b2MBstr(this._scanStateCounters.TotalCount.TotalFileSize)));

            NXLogger.LogInfo("Log Item Counters:\n\n");

            // The item counters are keyed by the ItemCounterType names. The total comes from a
            // separate property, not from this dictionary.
            IDictionary<string, ITypeItemCounter> itemCountTypes = this._scanStateCounters.ItemCounterTypes;

            ITypeItemCounter mailboxItemCounter = itemCountTypes[ItemCounterType.Type.MAILBOX.ToString()];
            ITypeItemCounter mailCounter        = itemCountTypes[ItemCounterType.Type.MAIL.ToString()];
            ITypeItemCounter calendarCounter    = itemCountTypes[ItemCounterType.Type.CALENDAR.ToString()];
            ITypeItemCounter contactCounter     = itemCountTypes[ItemCounterType.Type.CONTACTS.ToString()];
            ITypeItemCounter taskCounter        = itemCountTypes[ItemCounterType.Type.TASKS.ToString()];
            ITypeItemCounter journalCounter     = itemCountTypes[ItemCounterType.Type.JOURNAL.ToString()];
            ITypeItemCounter totalCounter       = this._scanStateCounters.TotalItemCount;

            // Each item line uses the same layout: type name, item count, attachment count, then
            // item and attachment sizes in MB.
            NXLogger.LogInfo(String.Format("{0, -25}, Count: {1, 10}, AttachmentCount: {2, 10}, Size: {3,10} MB, Attachment Size {4,10} MB",
                                                mailboxItemCounter.TypeName, mailboxItemCounter.Count, mailboxItemCounter.AttachmentCount, b2MBstr(mailboxItemCounter.Size), b2MBstr(mailboxItemCounter.AttachmentSize)));
                                                 
            NXLogger.LogInfo(String.Format("{0, -25}, Count: {1, 10}, AttachmentCount: {2, 10}, Size: {3,10} MB, Attachment Size {4,10} MB",
                                                mailCounter.TypeName, mailCounter.Count, mailCounter.AttachmentCount, b2MBstr(mailCounter.Size), b2MBstr(mailCounter.AttachmentSize)));

            NXLogger.LogInfo(String.Format("{0, -25}, Count: {1, 10}, AttachmentCount: {2, 10}, Size: {3,10} MB, Attachment Size {4,10} MB",
                                                calendarCounter.TypeName, calendarCounter.Count, calendarCounter.AttachmentCount, b2MBstr(calendarCounter.Size), b2MBstr(calendarCounter.AttachmentSize)));

            NXLogger.LogInfo(String.Format("{0, -25}, Count: {1, 10}, AttachmentCount: {2, 10}, Size: {3,10} MB, Attachment Size {4,10} MB",
                                                contactCounter.TypeName, contactCounter.Count, contactCounter.AttachmentCount, b2MBstr(contactCounter.Size), b2MBstr(contactCounter.AttachmentSize)));

            NXLogger.LogInfo(String.Format("{0, -25}, Count: {1, 10}, AttachmentCount: {2, 10}, Size: {3,10} MB, Attachment Size {4,10} MB",
                                                taskCounter.TypeName, taskCounter.Count, taskCounter.AttachmentCount, b2MBstr(taskCounter.Size), b2MBstr(taskCounter.AttachmentSize)));
            
            NXLogger.LogInfo(String.Format("{0, -25}, Count: {1, 10}, AttachmentCount: {2, 10}, Size: {3,10} MB, Attachment Size {4,10} MB",
                                                journalCounter.TypeName, journalCounter.Count, journalCounter.AttachmentCount, b2MBstr(journalCounter.Size), b2MBstr(journalCounter.AttachmentSize)));

            // The totals line comes last and uses the same format as the per-type lines.
            NXLogger.LogInfo(String.Format("{0, -25}, Count: {1, 10}, AttachmentCount: {2, 10}, Size: {3,10} MB, Attachment Size {4,10} MB",
                                                totalCounter.TypeName, totalCounter.Count, totalCounter.AttachmentCount, b2MBstr(totalCounter.Size), b2MBstr(totalCounter.AttachmentSize)));
            // The save result is passed back unchanged by the logging above.
            return reportSaved;
        }


        /// <summary>
        /// Converts bytes to binary megabytes rounded to two places. Example: 3670016 bytes /
        /// 1048576 = 3.5, which is then formatted by DisplayCountersHelper.
        /// </summary>
        private string b2MBstr(ulong size)
        {
            const double bytes2Megabytes = 1024 * 1024; // 2^20, although typically we see this just as 10^6 instead for MB, but 
            //we yield a table called Mega Bytes normally even though the size is an imprecision of it, let just to the standard.
            double megaBytes = size / bytes2Megabytes;
            return DisplayCountersHelper.ConvertDoubleToString(DisplayCountersHelper.RoundTo2Decimals(megaBytes));
        }

        /// <summary>
        /// Builds one Report row, turns the accounts, counters, settings and file types into row
        /// lists tied to that report, and writes them all through one DBHelper call. Any exception,
        /// from building or from writing, is logged and returns false. The caller then rolls back
        /// the transaction and skips the reset.
        /// </summary>
        private bool GenerateReportRecord(String reportDBLocation, 
                                          String productVersion,
                                          AppType appType,
                                          IScanStateCountersBase counters, 
                                          IReadOnlyCredentials iReportedCredentials, 
                                          IUserAccountList iAccountList,
                                          SharedCS.Settings.ISettingsValuesImmutable iSettings,
                                          SharedCS.FileTypes.IFileTypesValuesImmutable iFileTypes)
        {
            bool recordCreated = true;
            try
            {
                // Read before the clock is reset, which happens only after this method succeeds.
                double elapsedTime = this._iElapsedTimeReader.ElapsedTimeSecs;

                NXExchangeShared.SQLiteDB.Report nxExchangeReportInfo = new NXExchangeShared.SQLiteDB.Report();
                nxExchangeReportInfo.AppVersion = productVersion;
                // EndTime was stamped by CreateReport just before this call.
                nxExchangeReportInfo.CompletedDateTime = SharedCS.DateTimeDisplayFormatter.FormattedDateTime(counters.EndTime);
                nxExchangeReportInfo.EWSURL = iReportedCredentials.EwsUrl;
                nxExchangeReportInfo.Host = iReportedCredentials.Host;
                // Only the two known app types get a name. Any other value stores an empty name.
                switch (appType)
                {
                    case AppType.ScanApp:
                        nxExchangeReportInfo.Name = AppType.ScanApp.ToString();
                        break;
                    case AppType.OptimiserApp:
                        nxExchangeReportInfo.Name = AppType.OptimiserApp.ToString();
                        break;
                    default:
                        nxExchangeReportInfo.Name = String.Empty;
                        break;
                }
                // Convert.ToInt64 rounds to the nearest whole second, with ties going to the even
                // value. Example: 12.5 becomes 12 and 13.5 becomes 14.
                nxExchangeReportInfo.RunningTimeSeconds = Convert.ToInt64(elapsedTime);
                nxExchangeReportInfo.Username = iReportedCredentials.EwsUsername;
                // This is logged only. The report is still written with the NotDefined value.
                if (counters.Status == ReportStatus.NotDefined)
                {
                    NXLogger.LogError("The report status is set as 'Not Defined'.  This should never happen.");
                }
                // The status enum is stored as its numeric value.
                nxExchangeReportInfo.ReportStatus = (Int64)counters.Status;

                // GenerateReport takes lists, so the single report row is wrapped in one.
                List<NXExchangeShared.SQLiteDB.Report> iEnumerableNxExchangeReportInfo = new List<NXExchangeShared.SQLiteDB.Report>();
                iEnumerableNxExchangeReportInfo.Add(nxExchangeReportInfo);

                NXExchangeShared.SQLiteDB.ConvertCounters iConvertObj = new NXExchangeShared.SQLiteDB.ConvertCounters();
                // Every converter receives the same report row, so each child row belongs to this
                // report.
                List<NXExchangeShared.SQLiteDB.Mailbox> iEnuMailbox = iConvertObj.convertAccountsToMailboxes(iAccountList, nxExchangeReportInfo);
                List<NXExchangeShared.SQLiteDB.Totals> iEnuTotals = iConvertObj.convertCountersToTotals(counters, nxExchangeReportInfo);
                List<NXExchangeShared.SQLiteDB.Unsupported> iEnuUnsupported = iConvertObj.convertCountersToUnsupported(counters, nxExchangeReportInfo);
                List<NXExchangeShared.SQLiteDB.SkippedFileError> iEnuFileErrors = iConvertObj.convertCountersToSkippedFileError(counters, nxExchangeReportInfo);

                List<NXExchangeShared.SQLiteDB.Settings> iEnuSettingsList = new List<NXExchangeShared.SQLiteDB.Settings>();
                // A null settings object leaves an empty list, so no settings rows are written.
                if (iSettings != null)
                {
                    iEnuSettingsList = iConvertObj.ConvertSettings(iSettings, nxExchangeReportInfo);
                }

                List<NXExchangeShared.SQLiteDB.FTSettings> iEnuFtSettingsList = new List<NXExchangeShared.SQLiteDB.FTSettings>();
                List<NXExchangeShared.SQLiteDB.SelectedExts> iEnuSelectedExtsList = new List<NXExchangeShared.SQLiteDB.SelectedExts>();
                // Both file-type lists stay empty when iFileTypes is null.
                if (iFileTypes != null)
                {
                    iEnuFtSettingsList = iConvertObj.convertFileTypesSettings(iFileTypes, nxExchangeReportInfo);
                    iEnuSelectedExtsList = iConvertObj.ConvertSelectedExts(iFileTypes, nxExchangeReportInfo);
                }

                List<NXExchangeShared.SQLiteDB.ItemCounter> iEnuItemCounters = iConvertObj.convertCountersToItemCounters(counters, nxExchangeReportInfo);

                // The helper is opened with an integrity check and disposed when the write ends,
                // even if the write throws.
                using (NXExchangeShared.SQLiteDB.DBHelper dbHelper = new NXExchangeShared.SQLiteDB.DBHelper(reportDBLocation, /* checkIntegrity */ true))
                {
                    // Creates and initialises the database file when needed, so the first report
                    // can be written to a new location.
                    dbHelper.CreateAndInitDBIfRequired();
                    dbHelper.GenerateReport(
                        iEnumerableNxExchangeReportInfo,
                        iEnuMailbox,
                        iEnuTotals,
                        iEnuUnsupported,
                        iEnuFileErrors,
                        iEnuSettingsList,
                        iEnuFtSettingsList,
                        iEnuSelectedExtsList,
                        iEnuItemCounters);
                }
            }
            catch (Exception ex)
            {
                NXLogger.LogException(ex, false, String.Empty, String.Empty);
                // The exception is not rethrown. The false result is how the failure reaches
                // Finished.
                recordCreated = false;
            }
            return recordCreated;
        }
        
        /// <summary>
        /// Maps each fatal exception kind to the report status of the same meaning.
        /// UnknownFatalException maps to Error. Any kind not listed stays NotDefined, which
        /// GenerateReportRecord logs as an error.
        /// </summary>
        private ReportStatus ConvertToReportStatus(NXPowerLiteFatalException.FatalExceptionType exType)
        {
            ReportStatus status = ReportStatus.NotDefined;
            switch (exType)
            {
                case NXPowerLiteFatalException.FatalExceptionType.ExOnPremiseCredentialsFailure:
                    {
                        status = ReportStatus.ExOnPremiseCredentialsFailure;
                    }
                    break;
                case NXPowerLiteFatalException.FatalExceptionType.OX365CredentialsFailure:
                    {
                        status = ReportStatus.OX365CredentialsFailure;
                    }
                    break;
                case NXPowerLiteFatalException.FatalExceptionType.NonTransientException:
                    {
                        status = ReportStatus.NonTransientFatalException;
                    }
                    break;
                case NXPowerLiteFatalException.FatalExceptionType.UnknownFatalException:
                    {
                        status = ReportStatus.Error;
                    }
                    break;
            }
            return status;
        }

        /// <summary>
        /// Records how DoWork ended. Finished and CreateReport branch on this value.
        /// </summary>
        public enum ScanFinishState
        {
            /// <summary>
            /// Set at the start of each run and again after the loop ends. Finished pauses the
            /// clock and writes a report for this state.
            /// </summary>
            FinishedNormally,
            /// <summary>
            /// Set when the abort flag is found or a UserStoppedException reaches DoWork. The
            /// report is written with UserAbort status.
            /// </summary>
            StoppedByUserAbort,
            /// <summary>
            /// Set for user pauses and for credentials needing attention. No report is written, so
            /// the run can resume.
            /// </summary>
            StoppedToResumeLater,
            /// <summary>
            /// Set for NXPowerLiteFatalException and for errors before the loop. The report status
            /// comes from ConvertToReportStatus.
            /// </summary>
            FatalException
        }

        /// <summary>
        /// Public checkpoint for collaborators given this scanner, such as ItemsIterator and item
        /// visitors. It may block or throw just like the base checkpoint it calls.
        /// </summary>
        public void HandleStoppedOrPaused()
        {
            PauseOrThrowOnStoppedOrPaused();
        }

        /// <summary>
        /// Public query for collaborators. It returns the base class's pause flag.
        /// </summary>
        public bool IsPaused()
        {
            return HasUserPaused();
        }

    }
}
