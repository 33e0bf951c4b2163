using System.ServiceProcess;
using System.Threading;

namespace BellaLixService
{
    /// <summary>
    /// Main NXExchangeOptimizer service thread class. 
    /// </summary>
    public class Service1 : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Main constructor.
        /// </summary>
        public Service1()
        {
            // InitializeComponent sets ServiceName to "Service1", so the assignment below must
            // come after it or the name will not match the installer's ServiceName.
            this.InitializeComponent();

            // Initialise TELLETRA Exchange Optimiser service name and props. 
            ServiceName = "NXExchangeOptimizerSvc";
            CanPauseAndContinue = false;
            // AutoLog is off so the base class writes no start/stop entries of its own; start and
            // stop are logged explicitly through NXEventLogger instead.
            AutoLog = false; 
        }

        /// <summary>
        /// From service base class, handler for service start.
        /// Instantiates thread worker class and execute the scanner function that 
        /// optimises the mailboxes.
        /// </summary>
        /// <param name="args">Service run arguments.</param>
        protected override void OnStart(string[] args)
        {
            // Calls base OnStart.
            base.OnStart(args);

            // Log service start.
            SharedCS.NXLogger.LogInfo("Service starting up");
            SharedCS.NXEventLogger.LogInfo(1000L);

            // Instantitate thread worker.
            _threadWorker = new SvcThreadWorker();
            // The worker calls Stop on this service from its own thread when scanning ends or
            // setup is missing, so the reference must be set before the thread starts.
            _threadWorker.Service = this;

            // Spawn nx Exchange optimiser thread.
            _threadOpt = new System.Threading.Thread(_threadWorker.DoWork);

            // Starts optimiser thread.
            _threadOpt.Start();
        }

        /// <summary>
        /// From service base class.
        /// Logs and notify service stop request. To handle stop personalised exceptions 
        /// are avoided within thread processing to minimise thread/process blocks.
        /// </summary>
        protected override void OnStop()
        {
            SharedCS.NXLogger.LogInfo("Service Stop Requested");
            base.OnStop();

            // A finished worker has already asked the service to stop, so the pause and join are
            // skipped to avoid waiting on a thread that is stopping anyway.
            if (_threadOpt != null && _threadWorker != null && !_threadWorker.ProcessingComplete)
            {
                // Request pause of worker thread.
                SharedCS.NXLogger.LogDebug("Optimizing thread still alive so calling RequestPause on worker thread...");
                // Pausing is the only stop signal the worker honours; the scanner is expected to
                // leave DoWork once paused, letting the join below succeed.
                _threadWorker.RequestPause();

                // Wait a few seonds for thread to finish.
                while (false == _threadOpt.Join(1000))
                {
                    // Requesting more time because the thread won't stop.
                    this.RequestAdditionalTime(5000);
                }
            }

            // Logs shutdown.
            SharedCS.NXLogger.LogInfo("Service shutting down");
            // This event is written even when the worker thread has not ended, because the join
            // loop only exits once it has.
            SharedCS.NXEventLogger.LogInfo(1001L);
        }


        /// <summary>
        /// Service shutdown.
        /// </summary>
        /// <param name="disposing">True if Service is in process of being disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && null != components)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Service Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }

        #endregion


        /// <summary>
        /// Private thread object.
        /// </summary>
        private Thread _threadOpt;
        /// <summary>
        /// Thread worker class (spawns optimisation thread). 
        /// </summary>
        private SvcThreadWorker _threadWorker;
        /// <summary>
        /// Designer components container.
        /// </summary>
        private System.ComponentModel.IContainer components;
    }
}
