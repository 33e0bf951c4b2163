using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using SharedCS;
using System.Threading;

namespace BellaLixService
{
    /// <summary>
    /// Thread worker class to scan and optimise users mailboxes.
    /// </summary>
    class SvcThreadWorker
    {
        /// <summary>
        /// Sync object.
        /// </summary>
        private object _serviceSyncObj = new object();

        /// <summary>
        /// Sync object for pause requests.
        /// </summary>
        private object _objPauseLock = new object();

        /// <summary>
        /// Service base object which enables service (from thread) to be started 
        /// stopped, etc.
        /// </summary>
        public System.ServiceProcess.ServiceBase Service { get; set; }

        /// <summary>
        /// Nx Exchange Scanner/Optimiser class variable
        /// </summary>
        private NXExchangeScannerFramework.ScanExchange _scanner;

        /// <summary>
        /// Whether scanning has completed.
        /// </summary>
        private bool _bComplete;

        /// <summary>
        /// Whether a pause was requested before the scanner was created.
        /// </summary>
        private bool _bPauseRequestedBeforeScannerCreated;

        /// <summary>
        /// Thread worker method that starts the nx Exchange scanner/optimiser.
        /// </summary>
        public void DoWork()
        {
            bool bCriticalExceptionWasThrown;

            // Reset pause request flag.
            lock (_objPauseLock)
            {
                // A pause left over from an earlier run must not pause a freshly created scanner.
                _bPauseRequestedBeforeScannerCreated = false;
            }

            string strNXPowerLiteExchangeVersion = AssemblyProperties.GetVersion();
            string strReportLocation = NXExchangeShared.SQLiteDB.ReportLocator.ReportLocation;

            try
            {
                lock (_serviceSyncObj)
                {
                    _bComplete = false;
                }

                // Make sure event log source is registered and exists, if not stop service. Registration happens during installation of this application.
                if (!EventLog.SourceExists("NXPowerLite for Microsoft Exchange"))
                {
                    // StopService throws ServiceStopException, so no step after a failed check
                    // runs; each check relies on that to leave DoWork.
                    SharedCS.NXLogger.LogError("Existing startup of Service because the Windows Event Log source is not registered. Suggest reinstalling NXPowerLite for Microsoft Exchange to register Event Log Source.");
                    // If EventLog source does not exist on service start then
                    // shut service gracefully and log issue.
                    StopService();
                }


                // Read the service configuration from the service configuration provider.
                NXExchangeShared.SvcConfigProvider.SvcConfigurationProviderDBManager svcConfigurationDBManager
                        = new NXExchangeShared.SvcConfigProvider.SvcConfigurationProviderDBManager();
                NXExchangeShared.SvcConfigProvider.ISvcConfigurationProvider svcConfigurationProvider
                        = svcConfigurationDBManager.SvcConfigProvider;

                // Every check below ends the thread through StopService, so the scanner is only
                // built once configuration, credentials and at least one mailbox are all present.
                if (!svcConfigurationProvider.HasConfigurationData())
                {
                    NXLogger.LogError("There is no configuration data for the service. Please configure the service from the NXPowerLite for Exchange dashboard");
                    NXEventLogger.LogStopFatal(NXLogger.GetLastMessage());

                    // If Svc configuration does not exist then shut service gracefully and log issue.
                    // Service stop will be happening since service is not configured.
                    StopService();
                }

                // Get credentials model given data of type SvcConfigurationDB
                SvcCredentialsProvider credentialsProvider = new SvcCredentialsProvider(svcConfigurationProvider);

                // Create model and initialize from DB
                if (!credentialsProvider.HasCredentials)
                {
                    NXLogger.LogError("The service credentials are incorrect. Please configure the service from the NXPowerLite for Exchange dashboard, and ensure the service is running as the correct user");
                    NXEventLogger.LogStopFatal(NXLogger.GetLastMessage());

                    // Shut service gracefully and log issue.
                    // Service stop will be happening since service is not configured.
                    StopService();
                }

                // Get active directory interfaces to DB.
                NXExchangeShared.Scanner.ActiveDirectoryNameListDB activeDirectoryNameListDB = new NXExchangeShared.Scanner.ActiveDirectoryNameListDB();
                NXActiveDirectory.IUserAccountList accountList = activeDirectoryNameListDB;
                NXActiveDirectory.IAccountListInitialiser accountListInitialiser = activeDirectoryNameListDB;

                // An empty mailbox list would give the scanner nothing to do, so the service stops
                // rather than scanning zero accounts.
                if (accountList.NumAccounts == 0)
                {
                    NXLogger.LogError("The service has not loaded any mailboxes to process");

                    // Shut service gracefully and log issue.
                    // Service stop will be happening since service is not configured.
                    StopService();
                }

                // Instantiate DBHelper.
                NXExchangeShared.SQLiteDB.DBHelper helper = new NXExchangeShared.SQLiteDB.DBHelper(NXExchangeShared.SQLiteDB.ReportLocator.ReportLocation, false);

                // Instantiate item visitor.
                BellaLix.NXItemOptimizerVisitor visitor = new BellaLix.NXItemOptimizerVisitor();

                // Instantiate settings and file type objects.
                SharedCS.Settings.ISettingsValuesMutable settings = new NXExchangeShared.Scanner.PersistedSettingsDB();
                SharedCS.FileTypes.IFileTypesValuesMutable fileTypes = new NXExchangeShared.Scanner.PersistedFileTypesDB();

                // Set settings and file types
                visitor.SetSettings(settings, fileTypes);

                // Extended property - wanted for scanning.
                Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition[] extendedPropertyDefinition = new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition[1] {
				BellaLix.ItemExtendedPropertyUtilities.NXOptExtendedPropertyDefinition
			};


                NXExchangeShared.ElapsedTime.ElapsedTimeManager elapsedTimeManager = new NXExchangeShared.ElapsedTime.ElapsedTimeManager(new NXExchangeShared.ElapsedTime.ElapsedTimePersistDB(), new NXExchangeShared.ElapsedTime.UTCNowProvider());

                // Creating the scanner and applying a pause that arrived early happen under the
                // same lock as RequestPause, so a pause request is never lost between the two.
                lock (_objPauseLock)
                {
                    // Instantiate scanner.
                    _scanner = new NXExchangeScannerFramework.ScanExchange(new SvcStateChangeHandlerStub(), // Create stub object.
                            credentialsProvider.Credentials, // Credential model (mutable)
                            credentialsProvider.ReportedCredentials, // Credential model (non-mutable)
                            accountList, // Account list
                            accountListInitialiser, // Account list initialiser
                            visitor, // Item visitor
                            new NXExchangeShared.Scanner.ItemIdListDB(), // Item list
                            new NXExchangeShared.Scanner.ScanStateCountersBaseDB(), // Scan state counters
                            new NXExchangeShared.Scanner.UserAbortGenerateReportFlagDB(), // User abort  generate report flag
                            true, // Generate report on check
                            extendedPropertyDefinition, // Extended prop defs required for this scan.
                            settings, fileTypes, // settings and file types,
                            elapsedTimeManager, elapsedTimeManager);

                    // If the pause was requested before the scanner was created, then apply now.
                    if (_bPauseRequestedBeforeScannerCreated)
                    {
                        this._scanner.Pause();
                        _bPauseRequestedBeforeScannerCreated = false;
                    }
                }

                SharedCS.NXLogger.LogDebug("Scanner created");

                // Start Scanner - will be long process.
                _scanner.DoWork();

                bCriticalExceptionWasThrown = false;
                // Finished is given a null exception on a normal run; the catch block below passes
                // the exception instead.
                this._scanner.Finished(strReportLocation, strNXPowerLiteExchangeVersion, null, out bCriticalExceptionWasThrown);

                // A paused scanner returns here because OnStop asked for it; in that case OnStop
                // is already stopping the service, so Stop is not called again.
                if (!PauseRequested()) // Comes out of processing when it is finished.
                {
                    StopService();
                }
            }
            catch (ServiceStopException)
            {
                // Service has stopped, either by user's request or because it could not run.
                // No logging is needed here.
            }
            catch (Exception ex) // Safe guard against SVC stopped because of un-expected issues.
            {
                NXLogger.LogException(ex, false, string.Empty, string.Empty);

                bCriticalExceptionWasThrown = false;
                // If the failure happened before the scanner existed there is no scan to finish,
                // so only the service is stopped.
                if (null != this._scanner)
                {
                    this._scanner.Finished(strReportLocation, strNXPowerLiteExchangeVersion, ex, out bCriticalExceptionWasThrown);
                }

                // The non-throwing variant is used because throwing again from inside the catch
                // would leave the thread with an unhandled exception.
                this.StopServiceNoThrow();
            }
        }

        /// <summary>
        /// Requests the scanner to pause, or remembers the request until the scanner is created.
        /// </summary>
        public void RequestPause()
        {
            lock (_objPauseLock)
            {
                NXLogger.LogTrace("SvcThreadWorker.RequestPause");

                // Until the scanner exists the request is only remembered; DoWork applies it right
                // after creating the scanner.
                if (null != _scanner)
                {
                    NXLogger.LogDebug("Setting scanner pause flag");

                    _scanner.Pause();
                }
                else
                {
                    _bPauseRequestedBeforeScannerCreated = true;
                }
            }
        }

        /// <summary>
        /// Whether a pause has been requested.
        /// </summary>
        /// <returns>True if there is no scanner or the scanner is paused.</returns>
        public bool PauseRequested()
        {
            // No scanner counts as paused, so a scan that never started is not treated as a run to
            // stop from DoWork.
            if (null == _scanner)
            {
                return true;
            }
            return _scanner.IsPaused();
        }

        /// <summary>
        /// To evaluated whether processing has completed.
        /// </summary>
        public bool ProcessingComplete
        {
            get
            {
                bool bRet;
                lock (_serviceSyncObj)
                {
                    bRet = _bComplete;
                }
                return bRet;
            }
        }

        /// <summary>
        /// Stops service without throwing an exception.
        /// </summary>
        private void StopServiceNoThrow()
        {
            // The flag is set before Stop so OnStop, which reads ProcessingComplete, skips pausing
            // and joining a thread that is already ending.
            lock (_serviceSyncObj)
            {
                _bComplete = true;
            }

            Service.Stop();
        }

        /// <summary>
        /// Stops service and throws a service stop exception.
        /// </summary>
        private void StopService()
        {
            StopServiceNoThrow();
            // Unwinds DoWork to its ServiceStopException catch, which skips all remaining setup
            // and scanning without further logging.
            throw new ServiceStopException();
        }

    }
}
