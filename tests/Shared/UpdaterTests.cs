using System;
using System.Data.SQLite;
using System.IO;
using Valmeria.SQLiteVersionUpdater;
using Xunit;

namespace BackEnd.Tests.Shared
{
    /// <summary>
    /// The report database's version updater, as Connection's static constructor runs it.
    /// </summary>
    public sealed class UpdaterTests : IDisposable
    {
        private const string Format = "Data Source={0};Version=3;";
        private readonly string _file = Path.Combine(Path.GetTempPath(), "BackEnd.Tests.report-" + Guid.NewGuid() + ".db");

        public void Dispose()
        {
            File.Delete(_file);
        }

        private long UserVersion(long? set = null)
        {
            using (var conn = new SQLiteConnection(string.Format(Format, _file)))
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandText = "PRAGMA user_version" + (set.HasValue ? " = " + set : string.Empty);
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void ANewDatabaseIsCreatedAndStampedOnce()
        {
            new DBUpdaterBuilder(_file, Format).GetUpdater().Update();

            // (7 << 16) | 0 = 458752, that is version 7.0.
            Assert.Equal((7 << 16) | 0, UserVersion());
            // Running the updater again on a stamped 7.0 file throws DBUpdaterIsUpdatedException.
            Assert.Throws<DBUpdaterIsUpdatedException>(() => new DBUpdaterBuilder(_file, Format).GetUpdater().Update());
        }

        [Theory]
        [InlineData((8 << 16) | 0, typeof(DBUpdaterVersionMismatchException))]
        [InlineData((6 << 16) | 3, typeof(DBUpdaterVersionMajorMismatchException))]
        public void ADatabaseOfAnotherVersionIsRefused(long stamp, Type refusal)
        {
            UserVersion(stamp);

            Exception e = Record.Exception(() => new DBUpdaterBuilder(_file, Format).GetUpdater().Update());

            Assert.IsType(refusal, e);
            // The refused file keeps its stamp.
            Assert.Equal(stamp, UserVersion());
            if (e is DBUpdaterVersionMismatchException)
            {
                // Unpacks the stamp: for example, 524288 >> 16 = 8 and 524288 & 0xFFFF = 0 give
                // Version 8.0.
                Assert.Equal(new Version((int)(stamp >> 16), (int)(stamp & 0xFFFF)), ((DBUpdaterVersionMismatchException)e).Version);
            }
        }
    }
}
