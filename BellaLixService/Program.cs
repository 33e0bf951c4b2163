using System;
using System.Linq;
using System.ServiceProcess;
using System.IO;

namespace BellaLixService
{
    /// <summary>
    /// Service class to load and start Service based on passed arguments.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main service load entry point.
        /// </summary>
        static void Main(string[] args)
        {
            // Any argument containing "testcredentials" prevents the service from running, and
            // Main then returns without doing anything.
            bool bRunningAsService = true;

            foreach (string str in args)
            {
                if (str.Contains("testcredentials"))
                {
                    bRunningAsService = false;
                }
            }

            // Services start with the system directory as their working directory, so relative
            // paths resolve against the executable's folder only after this change.
            if (bRunningAsService)
            {
                // More information: http://msdn.microsoft.com/en-us/library/zt39148a.aspx 
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

                // Run the service.
                System.ServiceProcess.ServiceBase[] ServicesToRun;
                ServicesToRun = new System.ServiceProcess.ServiceBase[] { new Service1() };
                System.ServiceProcess.ServiceBase.Run(ServicesToRun);

            }
        }
    }
}
