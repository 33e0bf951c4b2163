using System;
using System.Data.SQLite;
using System.IO;

namespace Valmeria.SQLiteVersionUpdater
{
    /// <summary>
    /// Builds the updater for one database file.
    /// </summary>
    public class DBUpdaterBuilder
    {
        private readonly string _db;
        private readonly string _connectionStringFormat;

        /// <param name="db">Path of the database file.</param>
        /// <param name="connectionStringFormat">Connection string whose {0} receives the path.</param>
        public DBUpdaterBuilder(string db, string connectionStringFormat)
        {
            _db = db;
            _connectionStringFormat = connectionStringFormat;
        }

        public DBUpdater GetUpdater()
        {
            return new DBUpdater(_db, _connectionStringFormat);
        }
    }

    /// <summary>
    /// Creates the database file, or brings an older one of the same major version up to this
    /// program's schema version, which it keeps in the file's user_version (major * 65536 + minor).
    /// The tables themselves are created by their owner with CREATE IF NOT EXISTS.
    /// </summary>
    public class DBUpdater
    {
        /// <summary>
        /// The schema version this program writes.
        /// </summary>
        public static readonly Version SchemaVersion = new Version(7, 0);

        private readonly string _db;
        private readonly string _connectionStringFormat;

        internal DBUpdater(string db, string connectionStringFormat)
        {
            _db = db;
            _connectionStringFormat = connectionStringFormat;
        }

        public void Update()
        {
            string folder = Path.GetDirectoryName(_db);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(string.Format(_connectionStringFormat, _db)))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "PRAGMA user_version";
                        long stored = Convert.ToInt64(cmd.ExecuteScalar());
                        Version version = new Version((int)(stored >> 16), (int)(stored & 0xFFFF));
                        if (version == SchemaVersion)
                        {
                            throw new DBUpdaterIsUpdatedException();
                        }
                        if (version > SchemaVersion)
                        {
                            throw new DBUpdaterVersionMismatchException(version);
                        }
                        if (0 != stored && version.Major != SchemaVersion.Major)
                        {
                            throw new DBUpdaterVersionMajorMismatchException(version);
                        }
                        // PRAGMA takes no parameters; the value is this program's own constant.
                        cmd.CommandText = "PRAGMA user_version = " + ((SchemaVersion.Major << 16) | SchemaVersion.Minor);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SQLiteException e)
            {
                throw new DBUpdaterFatalException(e);
            }
        }
    }

    /// <summary>The database already has this program's schema version.</summary>
    public class DBUpdaterIsUpdatedException : Exception
    {
    }

    /// <summary>The database was written by a newer version of the program.</summary>
    public class DBUpdaterVersionMismatchException : Exception
    {
        public DBUpdaterVersionMismatchException(Version version)
            : base("The database's schema version " + version + " is newer than " + DBUpdater.SchemaVersion)
        {
            Version = version;
        }

        public Version Version { get; private set; }
    }

    /// <summary>The database has an older major version, which this program can't upgrade.</summary>
    public class DBUpdaterVersionMajorMismatchException : Exception
    {
        public DBUpdaterVersionMajorMismatchException(Version version)
            : base("The database's schema version " + version + " can't be upgraded to " + DBUpdater.SchemaVersion)
        {
        }
    }

    /// <summary>The database could not be read or written.</summary>
    public class DBUpdaterFatalException : Exception
    {
        public DBUpdaterFatalException(Exception inner)
            : base(inner.Message, inner)
        {
        }
    }
}
