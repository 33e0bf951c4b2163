using System;
using SharedCS;

namespace NXExchangeShared
{
    /// <summary>
    /// Logs an unrecoverable error, lets the user open the log folder, and then ends the
    /// application.
    /// </summary>
    public class FatalError
    {
        /// <summary>
        /// Handle Fatal Error
        /// </summary>
        public static void HandleFatalError(Exception ex)
        {
            // Log the details.
            NXLogger.LogException(ex, true, String.Empty, String.Empty);

            // Log failure to eventlog
            NXEventLogger.LogStopFatal(NXLogger.GetLastMessage());

            // Log exception stack trace for debug
            NXLogger.LogFatal(ex.StackTrace);

            // After the LogFatal call, the last message is the stack trace, so this second event
            // log entry records the trace rather than the exception message.
            NXEventLogger.LogStopFatal(NXLogger.GetLastMessage());

            // When there is an inner exception, its message is appended, for example "Outer failed
            // Inner cause".
            HandleFatalError(ex.InnerException != null ? ex.Message + " " + ex.InnerException.Message : ex.Message);
        }

        /// <summary>
        /// Handle Fatal Error
        /// </summary>
        /// <param name="msg"></param>
        public static void HandleFatalError(string msg)
        {
            // Show task dialog to show error and provide user action
            CustomTaskDialog.ButtonEnum rtnButton = CustomTaskDialog.ShowCustomTaskDialogSync(new CustomTaskDialogConfig
            {
                titleString = Properties.Resources.FatalErrorMessageTitle,
                icon = Properties.Resources.alert,
                headerString = Properties.Resources.FatalErrorMessageHeader,
                // Append error message
                contentString = string.Format(Properties.Resources.FatalErrorMessageContent, msg),
                button2String = Properties.Resources.FatalErrorMessageButton2,
                button1String = Properties.Resources.FatalErrorMessageButton1
            });
            // Button2 is the only choice that opens the log folder. Every choice then exits.
            if (rtnButton == CustomTaskDialog.ButtonEnum.Button2)
            {
                // Open the log folder
                ShowLogFolder();
            }

            // Exit App
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// The call blocks the calling thread for three seconds after starting the shell process.
        /// </summary>
        public static void ShowLogFolder()
        {
            // Get log folder
            string strLogPath = NXLogger.GetLogPath();

            // Setup process information
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = strLogPath,
                UseShellExecute = true,
                Verb = "open"
            };
            // Mono's shell execute can't open a folder on Linux: hand it to the desktop's opener.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                startInfo = new System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + strLogPath + "\"") { UseShellExecute = false };
            }

            // Start process to open Explorer at defined location
            System.Diagnostics.Process.Start(startInfo);

            // Ensure that process can start up before we close the current application
            System.Threading.Thread.Sleep(3000);
        }
    }
}
