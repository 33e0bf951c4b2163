/*
 * Tests the two configuration readers. The app config reader runs inside a new application domain
 * whose .config holds the given appSettings. The registry reader runs against a scratch HKCU key,
 * which is created and then deleted.
 */
using System;
using BackEnd.Tests.Support;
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
        /// <summary>
        /// Runs inside the domain built by AppSettingsDomain. Starting at -1 shows whether
        /// ReadIntValue assigned a value.
        /// </summary>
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
        /// A numeric value is used; a missing or non-numeric value falls back to 250.
        /// </summary>
        [Theory]
        [InlineData("<add key='PageSize' value='100'/>", 100)]
        [InlineData("", 250)]
        [InlineData("<add key='PageSize' value='many'/>", 250)]
        public void PageSizeFallsBackToTheDefault(string appSettings, int expected)
        {
            Assert.Equal(expected, AppSettingsDomain.Run<AppConfigProbe, int>(appSettings, probe => probe.PageSize()));
        }

        [Fact]
        public void RegistryReaderReadsDwordsAndFallsBackToTheDefault()
        {
            // A GUID key under HKCU keeps runs apart; the finally block deletes it.
            string path = @"Software\BackEnd.Tests\" + Guid.NewGuid();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
            {
                // Written as a DWord, which ReadIntValue returns as 640.
                key.SetValue("JPEG file min pixel size", 640, RegistryValueKind.DWord);
            }
            try
            {
                using (var reader = new RegistryReader(Registry.CurrentUser, path))
                {
                    Assert.Equal(640, reader.ReadIntValue("JPEG file min pixel size", 1));
                    Assert.Equal(7, reader.ReadIntValue("Minimum item age in days", 7));
                }
                // A subkey that does not exist still gives the default.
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
