/*
 * Checks whether an account and password can log on as a service by calling LogonUser with a
 * service logon type, after splitting any domain prefix off the name. It maps the outcome to
 * ServiceConfigResult, logs failures with their Win32 error code, and releases the token on
 * success.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace SharedCS.ServiceConfig.Model
{
    public enum ServiceConfigResult
    {
        Success,
        LogonFailed
    }

    public interface IServiceConfig
    {
        ServiceConfigResult CheckServiceCredentials(string user, string password);
    }

    /// <summary>
    /// The configuration of one Windows service.
    /// </summary>
    public class ServiceConfigModel : IServiceConfig
    {
        private const int LOGON32_LOGON_SERVICE = 5;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        private readonly string _serviceName;

        public ServiceConfigModel(string serviceName, ServiceController controller)
        {
            _serviceName = serviceName;
        }

        /// <summary>
        /// Whether Windows accepts the account ("DOMAIN\user", ".\user" or "user@domain") and
        /// password for a service logon.
        /// </summary>
        public ServiceConfigResult CheckServiceCredentials(string user, string password)
        {
            string domain = null;
            int slash = user.IndexOf('\\');
            if (slash >= 0)
            {
                domain = user.Substring(0, slash);
                user = user.Substring(slash + 1);
            }

            IntPtr token;
            if (!LogonUser(user, domain, password, LOGON32_LOGON_SERVICE, LOGON32_PROVIDER_DEFAULT, out token))
            {
                // GetLastWin32Error is evaluated as a format argument, before the logging call
                // runs, so it still holds the error from LogonUser.
                NXLogger.LogInfo(string.Format("Logon check for the {0} service failed, error {1}", _serviceName, Marshal.GetLastWin32Error()));
                return ServiceConfigResult.LogonFailed;
            }
            // The token only proves that the logon worked, so it is closed at once.
            CloseHandle(token);
            return ServiceConfigResult.Success;
        }

        [DllImport("advapi32.dll", EntryPoint = "LogonUserW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
