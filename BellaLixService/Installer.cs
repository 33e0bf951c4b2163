using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace BellaLixService
{
    /// <summary>
    /// Lets installation tools find this installer and register the service.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Designer components container.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Sets up the service installers.
        /// </summary>
        public Installer()
        {
            InitializeComponent();

            #region // Setting the service installer & logon properties.
            // 1. The service runs under the Local System account.

            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            // LocalSystem is a built-in account, so installation needs no user name or password to
            // be supplied.
            processInstaller.Account = ServiceAccount.LocalSystem;


            // 2. Service installer ServiceName and base ServiceName need to matched.  
            // 3. Start type is Manual.

            ServiceInstaller serviceInstaller = new ServiceInstaller();
            // Manual start means the service never runs on boot; it has to be started on demand
            // and stops itself after one scan.
            serviceInstaller.StartType = ServiceStartMode.Manual;
            // Must equal the ServiceName set in Service1, otherwise the installed service fails to
            // start.
            serviceInstaller.ServiceName = "NXExchangeOptimizerSvc";
            // Make sure both the ServiceName values match else app will throw an error 
            // stating that the Win SVC cannot start.

            serviceInstaller.DisplayName = "NXPowerLite Exchange Optimizer";
            serviceInstaller.Description = "NXPowerLite Exchange Optimizer";
            #endregion


            // Both installers are required: the process installer sets the account and the service
            // installer registers the service itself.
            Installers.Add (processInstaller);
            Installers.Add (serviceInstaller);
        }



        /// <summary>
        /// Disposes the designer components.
        /// </summary>
        /// <param name="disposing">True if disposing managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && null != (this.components))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }



        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
