/*
 * Writes a temporary .config holding the given appSettings and creates an application domain with
 * the current base directory and that config. It creates the probe inside that domain, passes its
 * proxy to read, and then unloads the domain and deletes the file.
 */
using System;
using System.IO;

namespace BackEnd.Tests.Support
{
    /// <summary>
    /// Runs a probe in a new application domain whose program .config has these appSettings.
    /// </summary>
    internal static class AppSettingsDomain
    {
        public static TResult Run<TProbe, TResult>(string appSettings, Func<TProbe, TResult> read) where TProbe : MarshalByRefObject
        {
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            File.WriteAllText(config, "<configuration><appSettings>" + appSettings + "</appSettings></configuration>");
            AppDomain domain = AppDomain.CreateDomain("appSettings", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // Because TProbe derives from MarshalByRefObject, the result is a proxy, so calls
                // made in read run inside the new domain.
                return read((TProbe)domain.CreateInstanceAndUnwrap(typeof(TProbe).Assembly.FullName, typeof(TProbe).FullName));
            }
            finally
            {
                // Runs even when read throws, so no domain or config file is left behind.
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }
    }
}
