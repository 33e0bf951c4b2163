using System;
using System.IO;
using Microsoft.Win32;
using SharedCS.Configuration;
using Xunit;

namespace BackEnd.Tests.SharedCS
{
    /// <summary>
    /// Reads the app config of the domain it runs in.
    /// </summary>
    public class AppConfigProbe : MarshalByRefObject
    {
        public string Read(string key)
        {
            string value;
            return new AppConfigReaderWriter().ReadValue(key, out value) ? value : "(missing)";
        }

        public int PageSize()
        {
            int pageSize = -1;
            new AppConfigReaderWriter().ReadIntValue(AppConfigReaderWriter.Key.PageSize, ref pageSize, 250);
            return pageSize;
        }
    }

    public class ConfigurationTests
    {
        /// <summary>
        /// Runs the probe in an application domain whose program .config has these appSettings.
        /// </summary>
        private static T WithAppSettings<T>(string appSettings, Func<AppConfigProbe, T> read)
        {
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            File.WriteAllText(config, "<configuration><appSettings>" + appSettings + "</appSettings></configuration>");
            AppDomain domain = AppDomain.CreateDomain("config", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                var probe = (AppConfigProbe)domain.CreateInstanceAndUnwrap(typeof(AppConfigProbe).Assembly.FullName, typeof(AppConfigProbe).FullName);
                return read(probe);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        [Fact]
        public void MailboxKeysAreReadFromTheProgramsConfig()
        {
            string[] values = WithAppSettings("<add key='Mailbox1' value='ann@contoso.com'/><add key='Mailbox2' value=''/>",
                probe => new[] { probe.Read("Mailbox1"), probe.Read("Mailbox2"), probe.Read("Mailbox3") });

            Assert.Equal(new[] { "ann@contoso.com", "", "(missing)" }, values);
        }

        [Theory]
        [InlineData("<add key='PageSize' value='100'/>", 100)]
        [InlineData("", 250)]
        [InlineData("<add key='PageSize' value='many'/>", 250)]
        public void PageSizeFallsBackToTheDefault(string appSettings, int expected)
        {
            Assert.Equal(expected, WithAppSettings(appSettings, probe => probe.PageSize()));
        }

        [Fact]
        public void RegistryReaderReadsDwordsAndFallsBackToTheDefault()
        {
            string path = @"Software\BackEnd.Tests\" + Guid.NewGuid();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
            {
                key.SetValue("JPEG file min pixel size", 640, RegistryValueKind.DWord);
            }
            try
            {
                using (var reader = new RegistryReader(Registry.CurrentUser, path))
                {
                    Assert.Equal(640, reader.ReadIntValue("JPEG file min pixel size", 1));
                    Assert.Equal(7, reader.ReadIntValue("Minimum item age in days", 7));
                }
                using (var reader = new RegistryReader(Registry.CurrentUser, path + @"\missing"))
                {
                    Assert.Equal(7, reader.ReadIntValue("Minimum item age in days", 7));
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(path);
            }
        }
    }
}
