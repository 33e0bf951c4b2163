using Microsoft.Win32;

namespace SharedCS.ServiceConfig
{
    /// <summary>
    /// An installed Windows service, read from its registry key
    /// (HKLM\SYSTEM\CurrentControlSet\Services\name).
    /// </summary>
    public class WindowsService
    {
        private readonly string _serviceName;

        public WindowsService(string serviceName)
        {
            _serviceName = serviceName;
        }

        /// <summary>
        /// The account the service logs on as (its ObjectName, e.g. ".\svc" or "LocalSystem"); null
        /// when the service is not installed.
        /// </summary>
        public string UserName
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + _serviceName))
                {
                    return null == key ? null : key.GetValue("ObjectName") as string;
                }
            }
        }
    }
}
