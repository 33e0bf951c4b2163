/*
 * Opens and caches one SQLite connection for each mode. In file mode it points to a database file
 * under the common application data folder; in memory mode it uses an in-memory database. On first
 * open it attaches two more databases as State and Config and creates every table listed here that
 * is missing. GetConnection picks the mode from UseMemory, makes sure the folder exists in file
 * mode, and passes the setup to GetConnectionInternal, which stores the ready connection in the
 * matching static field. Later calls return that cached connection, so all callers share it.
 * Changing UseMemory after both exist only switches which cached connection is returned and leaves
 * the other open.
 */
using System;
using System.Data.SQLite;
using System.IO;

namespace NXExchangeShared.SQLiteDB
{
    /// <summary>
    /// Provides the shared database connection and creates the tables
    /// </summary>
    public static partial class Connection
    {
        /// <summary>
        /// Read once when the class is first used; it fills the {0} placeholder in the file
        /// connection string and in both file ATTACH statements.
        /// </summary>
        private static string _commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        private const string _dbConnection = "data source={0}\\Valmeria\\NXPowerLite for Exchange v7\\NXExchangeItems.db";
        private const string _dbConnectionMemory = "data source=:memory:";

        /// <summary>
        /// Attach Database - State
        /// </summary>
        private const string AttachStateDatabaseSQL = "ATTACH DATABASE '{0}\\Valmeria\\NXPowerLite for Exchange v7\\NXExchangeState.db' AS State";
        /// <summary>
        /// Each ATTACH of ':memory:' creates its own separate in-memory database, so State and
        /// Config stay distinct schemas in memory mode too.
        /// </summary>
        private const string AttachStateDatabaseMemorySQL = "ATTACH DATABASE ':memory:' AS State";

        /// <summary>
        /// Attach Database - Config
        /// </summary>
        private const string AttachConfigDatabaseSQL = "ATTACH DATABASE '{0}\\Valmeria\\NXPowerLite for Exchange v7\\NXExchangeConfig.db' AS Config";
        private const string AttachConfigDatabaseMemorySQL = "ATTACH DATABASE ':memory:' AS Config";

        /// <summary>
        /// SQL to create table for Items
        /// </summary>
        private const string CreateTableCurrentMailBoxItemSQL = @"CREATE TABLE if Not Exists [CurrentMailBoxItem] (
      [ItemId] text PRIMARY KEY UNIQUE
    )";

        /// <summary>
        /// SQL for create table for State.
        /// </summary>
        #region SQL State

        private const string CreateTableUserAccountSQL = 
@"CREATE TABLE if Not Exists [State].[UserAccount] (
       [UserAccountID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
       [Name] TEXT NOT NULL,
       [Status] INTEGER NOT NULL DEFAULT 0,
       [ErrorText] TEXT)";

        /// <summary>
        /// Name is the primary key, so the table holds at most one counter row per name.
        /// </summary>
        private const string CreateTableCounterSQL = 
@"CREATE TABLE if Not Exists [State].[Counter] (
       [Name] TEXT NOT NULL PRIMARY KEY,
       [NumberOfFiles] INTEGER NOT NULL DEFAULT 0,
       [TotalSize] INTEGER NOT NULL DEFAULT 0,
       [ReclaimedSize] INTEGER DEFAULT 0,
       [SkippedSize] INTEGER DEFAULT 0,
       [SkippedCount] INTEGER DEFAULT 0)";


        /// <summary>
        /// ReportStatus defaults to -1, not 0, when a row is inserted without it.
        /// </summary>
        private const string CreateTableCurrentJobSQL =
@"CREATE TABLE if Not Exists [State].[CurrentJob] (
      [StartDateTime] TEXT,
      [EndDateTime] TEXT,
      [ReportStatus] INTEGER DEFAULT -1,
      [UserAbortGenerateReport] INTEGER DEFAULT 0)";

        #endregion

        /// <summary> 
        /// SQL for create table for Config.
        /// </summary>
        #region SQL Config
        private const string CreateTableSettingsSQL = 
@"CREATE TABLE if Not Exists [Config].[Settings] (
      [ImgOptMSOResize] INTEGER NOT NULL,
      [ImgOptMSOSize] INTEGER NOT NULL,
      [ImgOptMSOJPEGQuality] INTEGER NOT NULL,
      [ImgOptPDFResize] INTEGER NOT NULL,
      [ImgOptPDFSize] INTEGER NOT NULL,
      [ImgOptPDFJPEGQuality] INTEGER NOT NULL,
      [ImgOptJPEGJPEGQuality] INTEGER NOT NULL,
      [HidContMSODiscardCropped] INTEGER NOT NULL,
      [HidContMSOFlattenEmbedded] INTEGER NOT NULL,
      [HidContPDFDeletePrivateData] INTEGER NOT NULL,
      [HidContJPEGRemoveEXIF] INTEGER NOT NULL,
      [HidContRemoveHidCont] INTEGER NOT NULL,
      [HidContOlderThan] INTEGER NOT NULL,
      [JPEGMinPixelSize] INTEGER NOT NULL )";

        private const string CreateTableFileTypeSettingsSQL = 
@"CREATE TABLE if Not Exists [Config].[FileTypeSettings] (
      [IncludeReadOnlyFiles] INTEGER NOT NULL,
      [IncludeFilesInZip] INTEGER NOT NULL,
      [ImgOptOlderThan] INTEGER NOT NULL )";

        /// <summary>
        /// Extension is the primary key, so each extension can appear at most once.
        /// </summary>
        private const string CreateTableSelectedExtensionsSQL = 
@"CREATE TABLE if Not Exists [Config].[SelectedExtensions] (
      [Extension] TEXT NOT NULL,
      PRIMARY KEY (Extension))";

        private const string CreateTableConfigProviderSQL =
@"CREATE TABLE if Not Exists [Config].[ConfigProvider] (
      [ExchangeURL] TEXT,
      [ActiveDirectoryIPAddress] TEXT)";

        /// <summary>
        /// Although grouped with the Config SQL, this table is created in the State database.
        /// </summary>
        private const string CreateTableElapsedTimeProviderSQL =
@"CREATE TABLE if Not Exists [State].[ElapsedTimeProvider] (
      [ElapsedTime] INTEGER DEFAULT 0,
      [LastUpdate] INTEGER DEFAULT 0)";

        #endregion

        /// <summary>
        /// SQL for create table for Reports.
        /// </summary>
        #region SQL Reports
        private const string CreateTableItemCounterSQL =
@"CREATE TABLE if Not Exists [State].[ItemCounter] (
      [Name] TEXT NOT NULL PRIMARY KEY,
      [ItemCount] INTEGER DEFAULT 0,
      [ItemSize] INTEGER DEFAULT 0,
      [AttachmentCount] INTEGER DEFAULT 0,
      [AttachmentSize] INTEGER DEFAULT 0)";
        #endregion

        /// <summary>
        /// SQLConnection instance for the DB, using singleton for the connection
        /// </summary>
        private static SQLiteConnection _conn = null;
        /// <summary>
        /// A separate cache for memory mode, so the file and memory connections are each set up
        /// only once and can exist side by side.
        /// </summary>
        private static SQLiteConnection _connMemory = null;

        private static bool _useMemory = false;

        const string DBDirectoryRelativePath = @"\Valmeria\NXPowerLite for Exchange v7";

        /// <summary>
        /// Get the connection based on UseMemory property
        /// </summary>
        /// <returns></returns>
        public static SQLiteConnection GetConnection()
        {
            if (_useMemory)
            {
                return GetConnectionInternal(_dbConnectionMemory, ref _connMemory, new string[] { AttachStateDatabaseMemorySQL, AttachConfigDatabaseMemorySQL });
            }
            else
            {
                // The folder must exist before opening, because SQLite creates a missing database
                // file but not its directory.
                CreateDBDirectoryIfNotExists();
                string dbConnection = string.Format(_dbConnection, _commonAppDataPath);
                return GetConnectionInternal(dbConnection, ref _conn, new string[] { AttachStateDatabaseSQL, AttachConfigDatabaseSQL });
            }
        }

        /// <summary>
        /// Set the Using physical db or memory.
        /// </summary>
        public static bool UseMemory
        {
            get
            {
                return _useMemory;
            }

            set
            {
                _useMemory = value;
            }
        }

        /// <summary>
        /// Delegating to the Singleton connection instance
        /// </summary>
        /// <returns></returns>
        public static SQLiteTransaction BeginTransaction()
        {
            // The transaction is opened on the shared cached connection that every caller of
            // GetConnection receives.
            return GetConnection().BeginTransaction();
        }

        /// <summary>
        /// Singleton method to retrieve the database connection
        /// </summary>
        /// <returns></returns>
        private static SQLiteConnection GetConnectionInternal(string dbConnection, ref SQLiteConnection conn, params string[] attachDatabaseSQLStrings)
        {
            if (conn == null)
            {
                // The connection is assigned through the ref only once it is set up, so if
                // opening or any later step throws, the next call sets it up again.
                SQLiteConnection newConn = new SQLiteConnection(dbConnection);
                newConn.Open();
                using (SQLiteCommand cmd = newConn.CreateCommand())
                {
                    foreach (string attachDatabaseSQL in attachDatabaseSQLStrings)
                    {
                        // The memory ATTACH strings have no placeholder, so Format returns them
                        // unchanged.
                        cmd.CommandText = string.Format(attachDatabaseSQL, _commonAppDataPath);
                        cmd.ExecuteNonQuery();
                    }
                    
                    //create table not exist
                    cmd.CommandText = CreateTableCurrentMailBoxItemSQL;
                    cmd.ExecuteNonQuery();

                    //create table not exist
                    cmd.CommandText = CreateTableUserAccountSQL;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = CreateTableCounterSQL;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = CreateTableCurrentJobSQL;
                    cmd.ExecuteNonQuery();


                    //create table not exist
                    cmd.CommandText = CreateTableSettingsSQL;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = CreateTableFileTypeSettingsSQL;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = CreateTableSelectedExtensionsSQL;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = CreateTableConfigProviderSQL;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = CreateTableElapsedTimeProviderSQL;
                    cmd.ExecuteNonQuery();
                    
                    //create table not exist
                    cmd.CommandText = CreateTableItemCounterSQL;
                    cmd.ExecuteNonQuery();
                }
                conn = newConn;
            }

            return conn;
        }

        /// <summary>
        /// Creates the directory for the database
        /// </summary>
        private static void CreateDBDirectoryIfNotExists()
        {
            // Builds the same folder that the connection string and the ATTACH paths point to.
            string dbDirPath = _commonAppDataPath + DBDirectoryRelativePath;
            if (!Directory.Exists(dbDirPath))
            {
                // CreateDirectory also creates any missing parent folders on the path.
                Directory.CreateDirectory(dbDirPath);
            }
        }
    }
}
