/*
 * Tests the state database. One test runs a probe in its own application domain, so the private
 * static Connection state it changes is thrown away when that domain unloads. The other test
 * checks that item IDs added and committed in two batches read back together in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BackEnd.Tests.Support;
using NXExchangeShared.Scanner;
using NXExchangeShared.SQLiteDB;
using Xunit;

namespace BackEnd.Tests.Shared
{
    /// <summary>
    /// Opens the state database on disk, under a data folder of its own, in the domain it runs in.
    /// </summary>
    public class StateDatabaseProbe : MarshalByRefObject
    {
        public string OpenAfterAFailedOpen(string dataFolder)
        {
            // Sets the private static field by reflection, so the database path falls under the
            // given folder.
            typeof(Connection).GetField("_commonAppDataPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, dataFolder);
            Connection.UseMemory = false;
            string database = Path.Combine(dataFolder, "Valmeria", "NXPowerLite for Exchange v7", "NXExchangeItems.db");
            // A directory at the database file's path makes the first GetConnection throw.
            Directory.CreateDirectory(database);
            Assert.ThrowsAny<Exception>(() => Connection.GetConnection());
            // With the directory removed, the next GetConnection must open again. The fresh
            // UserAccount table then counts "0".
            Directory.Delete(database);

            using (var cmd = Connection.GetConnection().CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT(*) FROM [State].[UserAccount]";
                return Convert.ToString(cmd.ExecuteScalar());
            }
        }
    }

    /// <summary>
    /// The state database the scan keeps its place in (J1, J2).
    /// </summary>
    public class StateDatabaseTests
    {
        [Fact]
        public void AConnectionThatFailedToOpenIsOpenedAgainOnTheNextCall()
        {
            string folder = Path.Combine(Path.GetTempPath(), "BackEnd.Tests.state-" + Guid.NewGuid().ToString("N"));
            try
            {
                // Empty appSettings; the probe runs in a new domain whose Connection statics start
                // fresh.
                Assert.Equal("0", AppSettingsDomain.Run<StateDatabaseProbe, string>("", probe => probe.OpenAfterAFailedOpen(Path.Combine(folder, "data"))));
            }
            finally
            {
                // Recursive delete removes the data folder the probe created.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ItemIdsAreCommittedFolderByFolder()
        {
            Connection.UseMemory = true;
            var list = new ItemIdListDB();
            // Resets before and after, so the list starts empty and leaves nothing for other tests
            // on the in-memory database.
            list.Reset();
            list.Add(new[] { "inbox-1" });
            list.Commit();
            list.Add(new[] { "sent-1" });
            list.Commit();
            // Both committed batches come back in insertion order, within the limit of 10.
            List<string> committed = list.GetNextItemIds(10);
            list.Reset();

            Assert.Equal(new[] { "inbox-1", "sent-1" }, committed);
        }
    }
}
