/*
 * Tests the copy of HKLM registry values into the stored settings. The constructor resets both
 * Config tables in the in-memory database to one fixed row each. Each theory then sets or removes
 * one value under Key through LocalMachineValue and runs the copy helper. It reads the result back
 * through a new Persisted*DB, and also checks that a seeded neighbour value was left as it was.
 */
using BackEnd.Tests.Support;
using NXExchangeShared.FileTypes;
using NXExchangeShared.Scanner;
using NXExchangeShared.Settings;
using NXExchangeShared.SQLiteDB;
using Xunit;

namespace BackEnd.Tests.Shared
{
    /// <summary>
    /// J13: the registry's values copied into the stored settings.
    /// </summary>
    public class SettingsImportTests
    {
        private const string Key = @"SOFTWARE\Valmeria\NXPowerLite for Microsoft Exchange\v6";

        public SettingsImportTests()
        {
            Connection.UseMemory = true;
            using (var cmd = Connection.GetConnection().CreateCommand())
            {
                // Clears and reseeds both tables, so every case starts from the same rows whatever
                // earlier tests stored.
                cmd.CommandText = "DELETE FROM [Config].[Settings]; DELETE FROM [Config].[FileTypeSettings];"
                    + " INSERT INTO [Config].[Settings] VALUES (1, 1024, 80, 1, 1024, 80, 80, 1, 1, 1, 1, 1, 1, 123);"
                    + " INSERT INTO [Config].[FileTypeSettings] VALUES (1, 0, 3);";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A positive value is copied as is, a negative one is stored as 0, and a missing value
        /// stores 500000.
        /// </summary>
        [Theory]
        [InlineData(640, 640)]
        [InlineData(-5, 0)]
        [InlineData(null, 500000)]
        public void JpegMinimumPixelSizeIsCopied(int? registry, int stored)
        {
            // The registry value is restored when this block ends, before the assertions read the
            // database.
            using (new LocalMachineValue(Key, "JPEG file min pixel size", registry))
            {
                SettingsHelper.CopyAppConfigPropertiesToDB(new PersistedSettingsDB());
            }

            Assert.Equal(stored, new PersistedSettingsDB().JPEGMinPixelSize);
            Assert.Equal(1024, new PersistedSettingsDB().ImgOptMSOSize);
        }

        /// <summary>
        /// Same pattern: 30 stays 30, -3 is stored as 0, and a missing value stores 7.
        /// </summary>
        [Theory]
        [InlineData(30, 30)]
        [InlineData(-3, 0)]
        [InlineData(null, 7)]
        public void MinimumItemAgeIsCopied(int? registry, int stored)
        {
            using (new LocalMachineValue(Key, "Minimum item age in days", registry))
            {
                FileTypesHelper.CopyAppConfigPropertiesToDB(new PersistedFileTypesDB());
            }

            Assert.Equal(stored, new PersistedFileTypesDB().ImgOptOlderThan);
            Assert.True(new PersistedFileTypesDB().IncludeReadOnlyFiles);
        }
    }
}
