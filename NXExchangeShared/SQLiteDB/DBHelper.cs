/*
 * Keeps the program's reports in a SQLite database. It creates the schema, seeds the lookup tables
 * for file types, error types, mailbox statuses and item counter types, writes a whole report with
 * its child rows in one transaction, hides reports from the list, and reads back the report list
 * and per-report notification data. The methods that do their own database work go through
 * UseNewOrPersistentConnectionTo, which uses the connection opened by the constructor when one was
 * requested and otherwise opens one for that call alone. The public InsertIntoTable helpers
 * instead work on a command the caller has already bound to a connection and transaction. Report
 * rows must be inserted before their children, because the children read the ReportID that the
 * report insert writes back onto the shared Report object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;

namespace NXExchangeShared.SQLiteDB
{
    /// <summary>
    /// Holds either just a connection string, or a string plus one open connection that every call
    /// shares until Dispose; the two modes differ only in how UseNewOrPersistentConnectionTo
    /// obtains a connection.
    /// </summary>
    public class DBHelper : IDisposable
    {

        #region CreateTables SQLs
        /// <summary>
        /// Lookup table of supported file types, filled by InitializeFileTypes. IsDBInitialized
        /// counts its rows to decide whether any seeding is needed.
        /// </summary>
        private const string CreateTableFileTypeSQL =
          @"CREATE TABLE if Not Exists [FileType] (
      [FileTypeID] text PRIMARY KEY UNIQUE,
      [Sequence] integer,
      [Name] text)";

        /// <summary>
        /// ReportID is assigned by SQLite through AUTOINCREMENT, since the insert binds it to NULL.
        /// ReportVisible is left out of the insert, so new reports get the default of 1, and
        /// DeleteReports sets it to 0 instead of removing the row.
        /// </summary>
        private const string CreateTableReportSQL =
            @"CREATE TABLE if Not Exists [Report] (
      [ReportID] integer PRIMARY KEY AUTOINCREMENT,
      [RunningTimeSeconds] integer,
      [Name] text,
      [EWSURL] text NOT NULL,
      [Host] text NOT NULL,
      [Username] text NOT NULL,
      [CompletedDateTime] text NOT NULL,
      [AppVersion] text NOT NULL,
      [ReportStatus] integer,
      [ReportVisible] integer DEFAULT 1)";

        /// <summary>
        /// Lookup of mailbox outcomes seeded by InitializeMailboxStatus; Sequence is not unique
        /// here, because several statuses share the value 3.
        /// </summary>
        private const string CreateTableMailboxStatusSQL =
            @"CREATE TABLE if Not Exists [MailboxStatus] (
      [MailboxStatusID] text PRIMARY KEY,
      [Sequence] integer)";

        /// <summary>
        /// One row per mailbox of a report; MailboxStatusID holds the text key of a MailboxStatus
        /// row, and GetReportNotificationData compares it with literal status names.
        /// </summary>
        private const string CreateTableMailboxSQL =
          @"CREATE TABLE if Not Exists [Mailbox] (
      [MailboxID] integer PRIMARY KEY AUTOINCREMENT,
      [ReportID] integer REFERENCES [Report] ([ReportID]),
      [Name] text,
      [MailboxStatusID] text REFERENCES [MailboxStatus] ([MailboxStatusID]) On Delete NO ACTION On Update NO ACTION)";

        /// <summary>
        /// The composite key allows one Totals row per file type per report, so a second entry for
        /// the same FileTypeID in one GenerateReport call makes the insert fail and the whole
        /// report roll back.
        /// </summary>
        private const string CreateTableTotalsSQL =
           @"CREATE TABLE if Not Exists [Totals] (
      [ReportID] integer REFERENCES [Report] ([ReportID]) On Delete NO ACTION On Update NO ACTION,
      [FileTypeID] text REFERENCES [FileType] ([FileTypeID]) On Delete NO ACTION On Update NO ACTION,
      [AfterSize] integer,
      [BeforeSize] integer,
      [Count] integer,
      PRIMARY KEY (ReportID, FileTypeID))";

        /// <summary>
        /// Unlike Totals, this table has its own AUTOINCREMENT key, so the same extension may
        /// appear in several rows for one report.
        /// </summary>
        private const string CreateTableUnsupportedSQL =
          @"CREATE TABLE if Not Exists [Unsupported] (
      [UnsupportedID] integer PRIMARY KEY AUTOINCREMENT,
      [ReportID] integer REFERENCES [Report] ([ReportID]) On Delete NO ACTION On Update NO ACTION,
      [Extension] text,
      [Size] integer,
      [Count] integer)";

        /// <summary>
        /// Lookup of skip reasons seeded by InitializeErrorTypes and referenced by
        /// SkippedFileError.ErrorTypeID.
        /// </summary>
        private const string CreateTableErrorTypeSQL =
            @"CREATE TABLE if Not Exists [ErrorType] (
      [ErrorTypeID] text PRIMARY KEY UNIQUE,
      [Sequence] integer)";

        /// <summary>
        /// One row per error type per report, enforced by the composite key.
        /// </summary>
        private const string CreateTableSkippedFileErrorSQL =
          @"CREATE TABLE if Not Exists [SkippedFileError] (
      [ReportID] integer REFERENCES [Report] ([ReportID]) On Delete NO ACTION On Update NO ACTION,
      [ErrorTypeID] text REFERENCES [ErrorType] ([ErrorTypeID]) On Delete NO ACTION On Update NO ACTION,
      [Size] integer,
      [Count] integer,
      PRIMARY KEY (ReportID, ErrorTypeID))";

        /// <summary>
        /// Per-report file-type options; the flag columns are integers, so boolean values arrive as
        /// SQLite integers.
        /// </summary>
        private const string CreateTableFileTypesSettingsSQL =
            @"CREATE TABLE if Not Exists [FileTypesSettings] (
      [FTSettingsID] integer PRIMARY KEY AUTOINCREMENT,
      [ReportID] integer REFERENCES [Report] ([ReportID]) On Delete NO ACTION On Update NO ACTION,
      [IncludeReadOnlyFiles] integer,
      [IncludeFilesInZip] integer,
      [ImgOptOlderThan] integer)";

        /// <summary>
        /// Per-report optimisation options, stored as integer columns, one row written per Settings
        /// object passed to GenerateReport.
        /// </summary>
        private const string CreateTableSettingsSQL =
            @"CREATE TABLE if Not Exists [Settings] (
      [SettingsID] integer PRIMARY KEY AUTOINCREMENT,
      [ReportID] integer REFERENCES [Report] ([ReportID]) On Delete NO ACTION On Update NO ACTION,
      [ImgOptMSOResize] integer,
      [ImgOptMSOSize] integer,
      [ImgOptMSOJPEGQuality] integer,
      [ImgOptPDFResize] integer,
      [ImgOptPDFSize] integer,
      [ImgOptPDFJPEGQuality] integer,
      [ImgOptJPEGJPEGQuality] integer,
      [HidContMSODiscardCropped] integer,
      [HidContMSOFlattenEmbedded] integer,
      [HidContPDFDeletePrivateData] integer,
      [HidContJPEGRemoveEXIF] integer,
      [HidContRemoveHidCont] integer,
      [HidContOlderThan] integer,
      [JPEGMinPixelSize] integer)";

        /// <summary>
        /// The composite key lets each extension be recorded only once per report.
        /// </summary>
        private const string CreateTableSelectedExtsSQL =
            @"CREATE TABLE if Not Exists [SelectedExts] (
      [ReportID] integer REFERENCES [Report] ([ReportID]) On Delete NO ACTION On Update NO ACTION,
      [Extension] text, 
      PRIMARY KEY (ReportID, Extension))";

        /// <summary>
        /// Has no key; SetLastNotifiedReportId keeps it at a single row by clearing it before each
        /// insert, and GetLastNotifiedReportId reads only the first row.
        /// </summary>
        private const string CreateTableReportNotificationStateSQL =
            @"CREATE TABLE if Not Exists [ReportNotificationState] (
      [LastNotifiedReportID] integer)";

        /// <summary>
        /// Lookup of item counter categories seeded by InitializeItemCounterTypes.
        /// </summary>
        private const string CreateTableItemCounterTypeSQL =
            @"CREATE TABLE if Not Exists [ItemCounterType] (
      [ItemCounterTypeID] text PRIMARY KEY UNIQUE,
      [Sequence] integer)";

        /// <summary>
        /// One row of item and attachment counts and sizes per counter type per report, enforced by
        /// the composite key.
        /// </summary>
        private const string CreateTableItemCounterSQL =
          @"CREATE TABLE if Not Exists [ItemCounter] (
      [ReportID] integer REFERENCES [Report] ([ReportID]) On Delete NO ACTION On Update NO ACTION,
      [ItemCounterTypeID] text REFERENCES [ItemCounterType] ([ErrorTypeID]) On Delete NO ACTION On Update NO ACTION,
      [ItemCount] integer,
      [ItemSize] integer,
      [AttachmentCount] integer,
      [AttachmentSize] integer,
      PRIMARY KEY (ReportID, ItemCounterTypeID))";
        #endregion create tables


        #region Insert SQLs
        /// <summary>
        /// Each insert statement uses named parameters that the matching InsertIntoTable helper
        /// binds with AddWithValue.
        /// </summary>
        private const string InsertIntoTableFileTypeSQL =
          @"INSERT INTO FileType (FileTypeID, Sequence, Name) VALUES (@FileTypeID, @Sequence, @Name)";

        /// <summary>
        /// ReportVisible is not listed, so the column default of 1 makes every newly inserted
        /// report visible in GetReportsList.
        /// </summary>
        private const string InsertIntoTableReportSQL =
            @"INSERT INTO Report (ReportID, RunningTimeSeconds, Name, EWSURL, Host, Username, CompletedDateTime, AppVersion, ReportStatus)
      VALUES (@ReportID, @RunningTimeSeconds, @Name, @EWSURL, @Host, @Username, @CompletedDateTime, @AppVersion, @ReportStatus)";

        private const string InsertIntoTableMailboxSQL =
            @"INSERT INTO Mailbox (MailboxID, ReportID, Name, MailboxStatusID) VALUES (@MailboxID, @ReportID, @Name, @MailboxStatusID)";

        private const string InsertIntoTableTotalsSQL =
            @"INSERT INTO Totals (ReportID, FileTypeID, AfterSize, BeforeSize, Count) VALUES (@ReportID, @FileTypeID, @AfterSize, @BeforeSize, @Count)";

        private const string InsertIntoTableUnsupportedSQL =
            @"INSERT INTO Unsupported (UnsupportedID, ReportID, Extension, Size, Count) VALUES (@UnsupportedID, @ReportID, @Extension, @Size, @Count)";

        private const string InsertIntoTableErrorTypeSQL =
            @"INSERT INTO ErrorType (ErrorTypeID, Sequence) VALUES (@ErrorTypeID, @Sequence)";

        private const string InsertIntoTableMailboxStatusSQL =
            @"INSERT INTO MailboxStatus (MailboxStatusID, Sequence) VALUES (@MailboxStatusID, @Sequence)";

        private const string InsertIntoTableSkippedFileErrorSQL =
            @"INSERT INTO SkippedFileError (ReportID, ErrorTypeID, Size, Count) VALUES (@ReportID, @ErrorTypeID, @Size, @Count)";

        private const string InsertIntoTableFileTypesSettingsSQL =
            @"INSERT INTO FileTypesSettings (FTSettingsID, ReportID, IncludeReadOnlyFiles, IncludeFilesInZip, ImgOptOlderThan) VALUES (@FTSettingsID, @ReportID, @IncludeReadOnlyFiles, @IncludeFilesInZip, @ImgOptOlderThan)";

        private const string InsertIntoTableSettingsSQL =
            @"INSERT INTO Settings (SettingsID, ReportID,ImgOptMSOResize, ImgOptMSOSize, ImgOptMSOJPEGQuality, ImgOptPDFResize, ImgOptPDFSize, ImgOptPDFJPEGQuality, ImgOptJPEGJPEGQuality,
      HidContMSODiscardCropped, HidContMSOFlattenEmbedded, HidContPDFDeletePrivateData, HidContJPEGRemoveEXIF, HidContRemoveHidCont, HidContOlderThan, JPEGMinPixelSize)
      VALUES (@SettingsID, @ReportID, @ImgOptMSOResize, @ImgOptMSOSize, @ImgOptMSOJPEGQuality, @ImgOptPDFResize, @ImgOptPDFSize, @ImgOptPDFJPEGQuality, @ImgOptJPEGJPEGQuality,
      @HidContMSODiscardCropped, @HidContMSOFlattenEmbedded, @HidContPDFDeletePrivateData, @HidContJPEGRemoveEXIF, @HidContRemoveHidCont, @HidContOlderThan, @JPEGMinPixelSize)";

        private const string InsertIntoTableSelectedExtsSQL =
            @"INSERT INTO SelectedExts (ReportID, Extension) VALUES (@ReportID, @Extension)";

        /// <summary>
        /// Only run straight after DeleteLastNotifiedReportID in the same transaction, which keeps
        /// the table at one row.
        /// </summary>
        private const string InsertIntoTableReportNotificationStateSQL =
            @"INSERT INTO ReportNotificationState (LastNotifiedReportID) VALUES (@LastNotifiedReportID)";

        private const string InsertIntoTableItemCounterTypeSQL =
          @"INSERT INTO ItemCounterType (ItemCounterTypeID, Sequence) VALUES (@ItemCounterTypeID, @Sequence)";

        private const string InsertIntoTableItemCounterSQL =
            @"INSERT INTO ItemCounter (ReportID, ItemCounterTypeID, ItemCount, ItemSize, AttachmentCount, AttachmentSize) VALUES (@ReportID, @ItemCounterTypeID, @ItemCount, @ItemSize, @AttachmentCount, @AttachmentSize)";
        #endregion Insert Sqls

        #region Delete SQLs
        private const string DeleteReportFromTableUnsupported =
            @"DELETE FROM Unsupported WHERE ReportID = @ReportID";

        private const string DeleteReportFromTableTotals =
            @"DELETE FROM Totals WHERE ReportID = @ReportID";

        private const string DeleteReportFromTableMailbox =
            @"DELETE FROM Mailbox WHERE ReportID = @ReportID";

        private const string DeleteReportFromTableReport =
            @"DELETE FROM Report WHERE ReportID = @ReportID";

        private const string DeleteReportFromTableFileTypesSettings =
            @"DELETE FROM FileTypesSettings WHERE ReportID = @ReportID";

        private const string DeleteReportFromTableSettings =
            @"DELETE FROM Settings WHERE ReportID = @ReportID";

        private const string DeleteReportFromTableSkippedFileError =
            @"DELETE FROM SkippedFileError WHERE ReportID = @ReportID";

        private const string DeleteReportFromTableSelectedExts =
            @"DELETE FROM SelectedExts WHERE ReportID = @ReportID";

        /// <summary>
        /// Has no WHERE clause, so it empties the whole ReportNotificationState table.
        /// </summary>
        private const string DeleteLastNotifiedReportID =
            @"DELETE FROM ReportNotificationState";
        #endregion Delete SQLs

        #region Select SQls

        /// <summary>
        /// Has no ReportVisible filter, so reports hidden by DeleteReports still count; over an
        /// empty table MAX yields NULL.
        /// </summary>
        private const string MaxReportIDSQL =
            @"SELECT MAX(ReportID) FROM Report";

        /// <summary>
        /// Lists only visible reports, newest first, because ReportIDs grow with each insert.
        /// </summary>
        private const string SelectReportsSQL =
            @"SELECT CompletedDateTime, ReportID FROM Report WHERE ReportVisible = 1 ORDER BY ReportID DESC";

        /// <summary>
        /// Reads the stored status integer that GetReportNotificationData casts to the report
        /// status enum.
        /// </summary>
        private const string SelectAbortedFlagSQL =
        @"SELECT ReportStatus FROM Report WHERE ReportID = @ReportID";

        /// <summary>
        /// Counts only mailboxes whose status is exactly 'Completed'; every other status, including
        /// the partial ones, is left out.
        /// </summary>
        private const string SelectReportNumMailboxesProcessedSQL =
            @"SELECT COUNT(*) FROM Mailbox WHERE ReportID = @ReportID AND MailboxStatusID = 'Completed'";

        /// <summary>
        /// SQLite names the unaliased result columns SUM(BeforeSize) and SUM(AfterSize), which is
        /// how GetReportNotificationData reads them back; both are NULL when the report has no
        /// Totals rows.
        /// </summary>
        private const string SelectBeforeAndAfterTotalsSQL =
            @"Select SUM(BeforeSize), SUM(AfterSize) FROM Totals WHERE ReportID = @ReportID";

        /// <summary>
        /// Hides a report rather than deleting it; its child rows stay in place.
        /// </summary>
        private const string SetReportToBeNonVisibleSQL =
           @"UPDATE Report Set ReportVisible = 0 WHERE ReportID = @ReportID";

        #endregion

        /// <summary>
        /// Used to open a connection per call whenever no persistent connection is held.
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// Non-null only from a persistent-mode constructor until Dispose; its presence is the sole
        /// switch UseNewOrPersistentConnectionTo checks.
        /// </summary>
        private SQLiteConnection _conn;
        #region Dispose
        #region Constructor & Destructor
        /// <summary>
        /// In persistent mode the connection is opened here, so a bad connection string or
        /// unreachable file throws from the constructor rather than from the first query.
        /// </summary>
        public DBHelper(string connectionString, bool persistentConnection = false)
        {
            _connectionString = connectionString;
            if (persistentConnection)
            {
                _conn = new SQLiteConnection(_connectionString);
                _conn.Open();
            }
        }

        ~DBHelper()
        {
            // This code will never run if there is a code to dispose any resources.
            Dispose(false);
        }

        #endregion

        #region Dispose of any unmanaged and managed resources
        /// <summary>
        /// Releases the persistent connection and suppresses the finalizer, since nothing remains
        /// for it to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Set even by the finalizer path, so a later Dispose call does nothing.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Only the disposing path touches _conn, because during finalization the connection object
        /// may already have been finalized itself. Setting _conn to null means a disposed helper
        /// still works, falling back to opening a new connection for each call.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_conn != null)
                    {
                        _conn.Dispose();
                        _conn = null;
                    }
                }
            }
            _disposed = true;
        }
        #endregion
        #endregion

        /// <summary>
        /// A connection opened here is disposed as soon as func returns, so func must finish all
        /// reading before returning; every caller in this class reads its results into memory
        /// first.
        /// </summary>
        private T UseNewOrPersistentConnectionTo<T>(Func<SQLiteConnection, T> func)
        {
            // Use the persistent connection if tehre is one, create a new connection otherwise
            if (_conn != null)
            {
                return func(_conn);
            }
            else
            {
                using (var newConnection = new SQLiteConnection(_connectionString))
                {
                    newConnection.Open();
                    return func(newConnection);
                }
            }
        }

        /// <summary>
        /// Wraps the action in a function returning null so both overloads share one
        /// connection-choosing implementation.
        /// </summary>
        private void UseNewOrPersistentConnectionTo(Action<SQLiteConnection> func)
        {
            // Use the persistent connection if tehre is one, create a new connection otherwise.
            UseNewOrPersistentConnectionTo((SQLiteConnection conn) =>
            {
                func(conn);
                return null as object;
            });
        }

        /// <summary>
        /// Safe to call repeatedly, since each CREATE uses IF NOT EXISTS; all tables are created in
        /// one transaction, so a failure leaves none of this batch committed.
        /// </summary>
        public void CreateTablesIfRequired()
        {
            UseNewOrPersistentConnectionTo((SQLiteConnection conn) =>
            {
                using (var transaction = conn.BeginTransaction())
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.Transaction = transaction;


                        cmd.CommandText = CreateTableFileTypeSQL;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = CreateTableReportSQL;
                        cmd.ExecuteNonQuery();

                        // Mailbox is created before MailboxStatus, which it references; SQLite
                        // accepts a REFERENCES clause naming a table that does not exist yet.
                        cmd.CommandText = CreateTableMailboxSQL;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = CreateTableTotalsSQL;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = CreateTableUnsupportedSQL;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = CreateTableErrorTypeSQL;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = CreateTableMailboxStatusSQL;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = CreateTableSkippedFileErrorSQL;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = CreateTableSettingsSQL;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = CreateTableFileTypesSettingsSQL;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = CreateTableSelectedExtsSQL;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = CreateTableReportNotificationStateSQL;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = CreateTableItemCounterTypeSQL;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = CreateTableItemCounterSQL;
                        cmd.ExecuteNonQuery();

                        // Reached only if every statement succeeded; on an exception the
                        // transaction is disposed uncommitted and rolled back.
                        transaction.Commit();
                    }
                    return;
                }
            });
        }

        /// <summary>
        /// Not repeatable on its own: running it on a table that already holds these IDs violates
        /// the primary key, throws, and rolls the batch back. CreateAndInitDBIfRequired calls it
        /// only when IsDBInitialized reports false.
        /// </summary>
        public void InitializeErrorTypes()
        {
            UseNewOrPersistentConnectionTo((SQLiteConnection conn) =>
            {
                using (var transaction = conn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.Transaction = transaction;
                        // Sequence values run from 1 to 20 in list order, one per type.
                        var errorTypes = new List<ErrorType>
                        {
                            new ErrorType("AlreadyOptimized", 1),
                            new ErrorType("CannotReduce", 2),
                            new ErrorType("SupportedNotSelected", 3),
                            new ErrorType("Encrypted", 4),
                            new ErrorType("JPEGFailsCriteria", 5),
                            new ErrorType("UnknownError", 6),
                            new ErrorType("UnsupportedType", 7),
                            new ErrorType("FileInUse", 8),
                            new ErrorType("OldOfficeVersion", 9),
                            new ErrorType("TaggingFailed", 10),
                            new ErrorType("Unparsable", 11),
                            new ErrorType("FastSaved", 12),
                            new ErrorType("PDFError", 13),
                            new ErrorType("PipeError", 14),
                            new ErrorType("PDFSubset", 15),
                            new ErrorType("FutureVersion", 16),
                            new ErrorType("OutOfSpace", 17),
                            new ErrorType("NotSavedByOffice", 18),
                            new ErrorType("UnsupportedTIFFFile", 19),
                            new ErrorType("UnsupportedTIFFTags", 20)
                        };

                        InsertIntoTableErrorType(cmd, errorTypes);

                        transaction.Commit();
                    }
                    return;
                }
            });
        }

        /// <summary>
        /// Like the other seeding methods, inserts in one transaction and fails as a whole if any
        /// status ID already exists.
        /// </summary>
        public void InitializeMailboxStatus()
        {
            UseNewOrPersistentConnectionTo((SQLiteConnection conn) =>
            {
                using (var transaction = conn.BeginTransaction())
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.Transaction = transaction;
                        // The error and partial statuses all share Sequence 3, and Unknown uses
                        // 100 to sort after everything else.
                        var mailboxStatuses = new List<MailboxStatus>
                        {
                            new MailboxStatus("Completed", 1),
                            new MailboxStatus("NotProcessed", 2),
                            new MailboxStatus("ErrorUnsupportedExchangeLocation", 3),
                            new MailboxStatus("ErrorNoImpersonationRights", 3),
                            new MailboxStatus("ErrorDoesNotExist", 3),
                            new MailboxStatus("ErrorOther", 3),
                            new MailboxStatus("PartialCancelled", 3),
                            new MailboxStatus("PartialOther", 3),
                            new MailboxStatus("Unknown", 100)
                        };

                        InsertIntoTableMailboxStatus(cmd, mailboxStatuses);

                        transaction.Commit();
                    }
                    return;
                }
            });
        }

        /// <summary>
        /// Seeds the six item counter categories in one transaction; the IDs begin with a lowercase
        /// letter, unlike the other lookup keys.
        /// </summary>
        public void InitializeItemCounterTypes()
        {
            UseNewOrPersistentConnectionTo((SQLiteConnection conn) =>
            {
                using (var transaction = conn.BeginTransaction())
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.Transaction = transaction;
                        var itemCounterTypes = new List<ICType>
                        {
                            new ICType("itemsIgnored", 1),
                            new ICType("itemsUnread", 2),
                            new ICType("itemsNotOldEnough", 3),
                            new ICType("itemsAlreadyOptimised", 4),
                            new ICType("itemsCandidate", 5),
                            new ICType("itemsError", 6),                            
                        };

                        InsertIntoTableItemCounterType(cmd, itemCounterTypes);

                        transaction.Commit();
                    }
                    return;
                }
            });
        }

        /// <summary>
        /// Judges the whole seeding by the FileType table alone. For example, 7 rows gives true and
        /// seeding is skipped; 0 rows gives false and all four Initialize methods run.
        /// </summary>
        public bool IsDBInitialized()
        {
            return UseNewOrPersistentConnectionTo((SQLiteConnection conn) =>
            {                
                // Must equal the number of entries in InitializeFileTypes; adding a file type
                // there without changing this makes the check fail, and reseeding would then hit
                // duplicate keys.
                int hardcodedFiletypeTypesCount = 7;
                int countFileTypeTypes = 0;

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"SELECT COUNT(*) FROM FileType";
                    countFileTypeTypes = Convert.ToInt32(cmd.ExecuteScalar());
                }
              

                return (hardcodedFiletypeTypesCount == countFileTypeTypes);
            });
        }

        /// <summary>
        /// Supplies the seven rows that IsDBInitialized expects; each FileTypeID is the key Totals
        /// rows refer to.
        /// </summary>
        public void InitializeFileTypes()
        {
            UseNewOrPersistentConnectionTo((SQLiteConnection conn) =>
            {
                using (var transaction = conn.BeginTransaction())
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.Transaction = transaction;

                        var fileTypes = new List<FileType>
                        {
                            new FileType("pdf", 1, "PDF"),
                            new FileType("powerpoint", 2, "PowerPoint"),
                            new FileType("word", 3, "Word"),
                            new FileType("excel", 4, "Excel"),
                            new FileType("jpeg", 5, "JPEG"),
                            new FileType("tiff", 6, "TIFF"),
                            new FileType("zip", 7, "Zip")
                        };

                        InsertIntoTableFileType(cmd, fileTypes);

                        transaction.Commit();
                    }
                    return;
                }
            });
        }
        

        /// <summary>
        /// Hides the given reports rather than deleting any rows. An empty list commits an empty
        /// transaction, and an ID with no report updates nothing without error.
        /// </summary>
        public void DeleteReports(List<long> reportIDs)
        {
            UseNewOrPersistentConnectionTo((SQLiteConnection conn) =>
            {
                using (var transaction = conn.BeginTransaction())
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.Transaction = transaction;

                        foreach (var reportID in reportIDs)
                        {
                            cmd.CommandText = SetReportToBeNonVisibleSQL;
                            cmd.Parameters.AddWithValue("@ReportID", reportID);
                            cmd.ExecuteNonQuery();
                        }

                        transaction.Commit();
                    }
                    return;
                }
            });
        }

        /// <summary>
        /// Writes one report run atomically: all nine tables are filled inside one transaction on
        /// one command, so either every row is committed or, on any exception, none is.
        /// </summary>
        public void GenerateReport(List<Report> reports, List<Mailbox> mailboxes, List<Totals> totals_array,
            List<Unsupported> unsupported_array, List<SkippedFileError> skipped_file_errors, List<Settings> settings,
            List<FTSettings> ftsettings_array, List<SelectedExts> selected_exts, List<ItemCounter> itemCounters)
        {
            UseNewOrPersistentConnectionTo((SQLiteConnection conn) =>
            {
                using (var transaction = conn.BeginTransaction())
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.Transaction = transaction;

                        // Must come first: it stores each generated ReportID on the Report
                        // objects, and every following helper reads Report.ReportID from its
                        // items. A child whose Report is not in reports would carry whatever ID
                        // that object already held.
                        InsertIntoTableReport(cmd, reports);
                        InsertIntoTableMailbox(cmd, mailboxes);
                        InsertIntoTableTotals(cmd, totals_array);
                        InsertIntoTableUnsupported(cmd, unsupported_array);
                        InsertIntoTableSkippedFileError(cmd, skipped_file_errors);
                        InsertIntoTableSettings(cmd, settings);
                        InsertIntoTableFileTypesSettings(cmd, ftsettings_array);
                        InsertIntoTableSelectedExts(cmd, selected_exts);
                        InsertIntoTableItemCounter(cmd, itemCounters);
                        transaction.Commit();
                    }
                    return;
                }
            });           
        }

        /// <summary>
        /// Like every InsertIntoTable helper, it expects cmd to already have its connection and
        /// transaction and never commits; the caller owns the transaction. CommandText is set
        /// inside the loop because some helpers switch it to last_insert_rowid between rows.
        /// </summary>
        public void InsertIntoTableFileType(SQLiteCommand cmd, List<FileType> fileTypes)
        {           
            foreach (var fileType in fileTypes)
            {
                cmd.CommandText = InsertIntoTableFileTypeSQL;
                cmd.Parameters.AddWithValue("@FileTypeID", fileType.FileTypeID);
                cmd.Parameters.AddWithValue("@Sequence", fileType.Sequence);
                cmd.Parameters.AddWithValue("@Name", fileType.Name);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts each error type with its ordering value; an empty list inserts nothing.
        /// </summary>
        public void InsertIntoTableErrorType(SQLiteCommand cmd, List<ErrorType> errorTypes)
        {
            foreach (var errorType in errorTypes)
            {
                cmd.CommandText = InsertIntoTableErrorTypeSQL;
                cmd.Parameters.AddWithValue("@ErrorTypeID", errorType.ErrorTypeID);
                cmd.Parameters.AddWithValue("@Sequence", errorType.Sequence);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Private, unlike the other helpers; it is used only by InitializeMailboxStatus.
        /// </summary>
        private void InsertIntoTableMailboxStatus(SQLiteCommand cmd, List<MailboxStatus> mailboxStatuses)
        {
            foreach (var mailboxStatus in mailboxStatuses)
            {
                cmd.CommandText = InsertIntoTableMailboxStatusSQL;
                cmd.Parameters.AddWithValue("@MailboxStatusID", mailboxStatus.MailboxStatusID);
                cmd.Parameters.AddWithValue("@Sequence", mailboxStatus.Sequence);
                cmd.ExecuteNonQuery();
            }
        }

        public void InsertIntoTableItemCounterType(SQLiteCommand cmd, List<ICType> itemCounterTypes)
        {
            foreach (var t in itemCounterTypes)
            {
                cmd.CommandText = InsertIntoTableItemCounterTypeSQL;
                cmd.Parameters.AddWithValue("@ItemCounterTypeID", t.ItemCounterTypeID);
                cmd.Parameters.AddWithValue("@Sequence", t.Sequence);
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Inserts each report and writes back the generated ReportID. Since the assignment goes
        /// onto the object held in the list, any Mailbox, Totals or other child that refers to the
        /// same instance sees the new ID.
        /// </summary>
        public void InsertIntoTableReport(SQLiteCommand cmd, List<Report> reports)
        {            
            foreach (var report in reports)
            {
                cmd.CommandText = InsertIntoTableReportSQL;
                // Binding NULL to an INTEGER PRIMARY KEY AUTOINCREMENT column makes SQLite choose
                // the next ID.
                cmd.Parameters.AddWithValue("@ReportID", DBNull.Value);
                cmd.Parameters.AddWithValue("@RunningTimeSeconds", report.RunningTimeSeconds);
                cmd.Parameters.AddWithValue("@Name", report.Name);
                cmd.Parameters.AddWithValue("@EWSURL", report.EWSURL);
                cmd.Parameters.AddWithValue("@Host", report.Host);
                cmd.Parameters.AddWithValue("@Username", report.Username);
                cmd.Parameters.AddWithValue("@CompletedDateTime", report.CompletedDateTime);
                cmd.Parameters.AddWithValue("@AppVersion", report.AppVersion);
                cmd.Parameters.AddWithValue("@ReportStatus", report.ReportStatus);
                cmd.ExecuteNonQuery();

                // last_insert_rowid is tracked per connection, and this runs on the same
                // connection and transaction, so it returns the row just inserted.
                cmd.CommandText = "SELECT last_insert_rowid()";
                long report_id = Convert.ToInt64(cmd.ExecuteScalar());
                report.ReportID = report_id;
                            
            }
        }

        /// <summary>
        /// Relies on InsertIntoTableReport having run first in the same transaction, so
        /// mailbox.Report.ReportID holds the generated ID; the new MailboxID is written back the
        /// same way.
        /// </summary>
        public void InsertIntoTableMailbox(SQLiteCommand cmd, List<Mailbox> mailboxes)
        {
            foreach (var mailbox in mailboxes)
            {
                cmd.CommandText = InsertIntoTableMailboxSQL;
                cmd.Parameters.AddWithValue("@MailboxID", DBNull.Value);
                cmd.Parameters.AddWithValue("@ReportID", mailbox.Report.ReportID);
                cmd.Parameters.AddWithValue("@Name", mailbox.Name);
                cmd.Parameters.AddWithValue("@MailboxStatusID", mailbox.MailboxStatusID);
                cmd.ExecuteNonQuery();

                cmd.CommandText = "SELECT last_insert_rowid()";
                long mailbox_id = Convert.ToInt64(cmd.ExecuteScalar());
                mailbox.MailboxID = mailbox_id;
            }
        }

        /// <summary>
        /// Totals have no generated key, so nothing is written back; the property BeforSize feeds
        /// the BeforeSize column.
        /// </summary>
        public void InsertIntoTableTotals(SQLiteCommand cmd, List<Totals> totals_array)
        {
            foreach (var totals in totals_array)
            {
                cmd.CommandText = InsertIntoTableTotalsSQL;
                cmd.Parameters.AddWithValue("@ReportID", totals.Report.ReportID);
                cmd.Parameters.AddWithValue("@FileTypeID", totals.FileTypeID);
                cmd.Parameters.AddWithValue("@AfterSize", totals.AfterSize);
                cmd.Parameters.AddWithValue("@BeforeSize", totals.BeforSize);
                cmd.Parameters.AddWithValue("@Count", totals.Count);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes back the generated UnsupportedID onto each object after its insert.
        /// </summary>
        public void InsertIntoTableUnsupported(SQLiteCommand cmd, List<Unsupported> unsupported_array)
        {
            foreach (var unsupported in unsupported_array)
            {
                cmd.CommandText = InsertIntoTableUnsupportedSQL;
                cmd.Parameters.AddWithValue("@UnsupportedID", DBNull.Value);
                cmd.Parameters.AddWithValue("@ReportID", unsupported.Report.ReportID);
                cmd.Parameters.AddWithValue("@Extension", unsupported.Extension);
                cmd.Parameters.AddWithValue("@Size", unsupported.Size);
                cmd.Parameters.AddWithValue("@Count", unsupported.Count);
                cmd.ExecuteNonQuery();

                cmd.CommandText = "SELECT last_insert_rowid()";
                long unsupported_id = Convert.ToInt64(cmd.ExecuteScalar());
                unsupported.UnsupportedID = unsupported_id;
            }
        }

        /// <summary>
        /// Each pair of ReportID and ErrorTypeID must be unique within the table, or the insert
        /// throws and the enclosing transaction is not committed.
        /// </summary>
        public void InsertIntoTableSkippedFileError(SQLiteCommand cmd, List<SkippedFileError> skipped_file_errors)
        {
            foreach (var skipped in skipped_file_errors)
            {
                cmd.CommandText = InsertIntoTableSkippedFileErrorSQL;
                cmd.Parameters.AddWithValue("@ReportID", skipped.Report.ReportID);
                cmd.Parameters.AddWithValue("@ErrorTypeID", skipped.ErrorTypeID);
                cmd.Parameters.AddWithValue("@Size", skipped.Size);
                cmd.Parameters.AddWithValue("@Count", skipped.Count);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes back the generated FTSettingsID onto each object after its insert.
        /// </summary>
        public void InsertIntoTableFileTypesSettings(SQLiteCommand cmd, List<FTSettings> ftsettings_array)
        {
            foreach (var ftsettings in ftsettings_array)
            {
                cmd.CommandText = InsertIntoTableFileTypesSettingsSQL;
                cmd.Parameters.AddWithValue("@FTSettingsID", DBNull.Value);
                cmd.Parameters.AddWithValue("@ReportID", ftsettings.Report.ReportID);
                cmd.Parameters.AddWithValue("@IncludeReadOnlyFiles", ftsettings.IncludeReadOnlyFiles);
                cmd.Parameters.AddWithValue("@IncludeFilesInZip", ftsettings.IncludeFilesInZip);
                cmd.Parameters.AddWithValue("@ImgOptOlderThan", ftsettings.ImgOptOlderThan);
                cmd.ExecuteNonQuery();

                cmd.CommandText = "SELECT last_insert_rowid()";
                long ftsettings_id = Convert.ToInt64(cmd.ExecuteScalar());
                ftsettings.FTSettingsID = ftsettings_id;
            }
        }

        /// <summary>
        /// Binds all sixteen columns, then stores the generated SettingsID on the object.
        /// </summary>
        public void InsertIntoTableSettings(SQLiteCommand cmd, List<Settings> settings)
        {
            foreach (var s in settings)
            {
                cmd.CommandText = InsertIntoTableSettingsSQL;
                cmd.Parameters.AddWithValue("@SettingsID", DBNull.Value);
                cmd.Parameters.AddWithValue("@ReportID", s.Report.ReportID);
                cmd.Parameters.AddWithValue("@ImgOptMSOResize", s.ImgOptMSOResize);
                cmd.Parameters.AddWithValue("@ImgOptMSOSize", s.ImgOptMSOSize);
                cmd.Parameters.AddWithValue("@ImgOptMSOJPEGQuality", s.ImgOptMSOJPEGQuality);
                cmd.Parameters.AddWithValue("@ImgOptPDFResize", s.ImgOptPDFResize);
                cmd.Parameters.AddWithValue("@ImgOptPDFSize", s.ImgOptPDFSize);
                cmd.Parameters.AddWithValue("@ImgOptPDFJPEGQuality", s.ImgOptPDFJPEGQuality);
                cmd.Parameters.AddWithValue("@ImgOptJPEGJPEGQuality", s.ImgOptJPEGJPEGQuality);
                cmd.Parameters.AddWithValue("@HidContMSODiscardCropped", s.HidContMSODiscardCropped);
                cmd.Parameters.AddWithValue("@HidContMSOFlattenEmbedded", s.HidContMSOFlattenEmbedded);
                cmd.Parameters.AddWithValue("@HidContPDFDeletePrivateData", s.HidContPDFDeletePrivateData);
                cmd.Parameters.AddWithValue("@HidContJPEGRemoveEXIF", s.HidContJPEGRemoveEXIF);
                cmd.Parameters.AddWithValue("@HidContRemoveHidCont", s.HidContRemoveHidCont);
                cmd.Parameters.AddWithValue("@HidContOlderThan", s.HidContOlderThan);
                cmd.Parameters.AddWithValue("@JPEGMinPixelSize", s.JPEGMinPixelSize);
                cmd.ExecuteNonQuery();

                cmd.CommandText = "SELECT last_insert_rowid()";
                long settings_id = Convert.ToInt64(cmd.ExecuteScalar());
                s.SettingsID = settings_id;
            }
        }

        /// <summary>
        /// Each extension must appear only once per report, because of the table's composite key.
        /// </summary>
        public void InsertIntoTableSelectedExts(SQLiteCommand cmd, List<SelectedExts> selected_exts)
        {
            foreach (var exts in selected_exts)
            {
                cmd.CommandText = InsertIntoTableSelectedExtsSQL;
                cmd.Parameters.AddWithValue("@ReportID", exts.Report.ReportID);
                cmd.Parameters.AddWithValue("@Extension", exts.Extension);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rows carry their report's generated ID and a counter type key from the ItemCounterType
        /// seed list.
        /// </summary>
        public void InsertIntoTableItemCounter(SQLiteCommand cmd, List<ItemCounter> itemCounters)
        {            
            foreach (var ic in itemCounters)
            {
                cmd.CommandText = InsertIntoTableItemCounterSQL;
                cmd.Parameters.AddWithValue("@ReportId", ic.Report.ReportID);
                cmd.Parameters.AddWithValue("@ItemCounterTypeID", ic.ItemCounterTypeID);
                cmd.Parameters.AddWithValue("@ItemCount", ic.ItemCount);
                cmd.Parameters.AddWithValue("@ItemSize", ic.ItemSize);
                cmd.Parameters.AddWithValue("@AttachmentCount", ic.AttachmentCount);
                cmd.Parameters.AddWithValue("@AttachmentSize", ic.AttachmentSize);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the highest ReportID ever stored, hidden reports included, or 0 when the Report
        /// table is empty.
        /// </summary>
        public long GetLatestReportID()
        {
            return UseNewOrPersistentConnectionTo((SQLiteConnection conn) =>
            {
                long r = 0;

                using (var cmd = new SQLiteCommand())
                {
                    cmd.Connection = conn;
                    cmd.CommandText = MaxReportIDSQL;
                    // MAX over no reports is NULL: the id stays 0.
                    object maxReportID = cmd.ExecuteScalar();
                    r = maxReportID is DBNull ? 0 : Convert.ToInt64(maxReportID);
                }

                return r;
            });
        }

        /// <summary>
        /// Returns 0 when nothing has been stored yet. Because SetLastNotifiedReportId keeps a
        /// single row, reading only the first row is enough.
        /// </summary>
        public long GetLastNotifiedReportId()
        {
            return UseNewOrPersistentConnectionTo((SQLiteConnection conn) =>
            {
                long r = 0;
                using (var cmd = new SQLiteCommand())
                {
                    cmd.Connection = conn;
                    cmd.CommandText = $"SELECT * from ReportNotificationState";
                    using (var rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            r = Convert.ToInt64(rdr["LastNotifiedReportID"]);
                        }
                    }
                }

                return r;
            });
        }

        /// <summary>
        /// Replaces the stored ID by deleting every row and inserting one inside a single
        /// transaction, so the table holds exactly one row afterwards, and other connections see
        /// either the old row or the new one.
        /// </summary>
        public void SetLastNotifiedReportId(long lastNotifiedReportId)
        {
            UseNewOrPersistentConnectionTo((SQLiteConnection conn) =>
            {
                using (var transaction = conn.BeginTransaction())
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.Transaction = transaction;

                        cmd.CommandText = DeleteLastNotifiedReportID;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = InsertIntoTableReportNotificationStateSQL;
                        cmd.Parameters.AddWithValue("@LastNotifiedReportID", lastNotifiedReportId);                        
                        cmd.ExecuteNonQuery();

                        transaction.Commit();
                    }
                    return;
                }
            });
        }


        /// <summary>
        /// Builds the summary for one report from several queries on one command: count of
        /// completed mailboxes, stored status, reclaimed bytes, and two flags derived from all its
        /// mailbox statuses. An unknown reportID gives zero mailboxes, both flags true, and the
        /// other fields at their defaults.
        /// </summary>
        public ReportNotificationData GetReportNotificationData(long reportID)
        {
            return UseNewOrPersistentConnectionTo((SQLiteConnection conn) =>
            {
                var result = new ReportNotificationData();
                using (var cmd = new SQLiteCommand())
                {
                    result.ReportID = reportID;

                    cmd.Connection = conn;
                    cmd.CommandText = SelectReportNumMailboxesProcessedSQL;
                    cmd.Parameters.AddWithValue("@ReportID", reportID);
                    result.NumMailboxes = Convert.ToInt32(cmd.ExecuteScalar());

                    // Reuses the command: the @ReportID parameter bound above is still in its
                    // parameter collection, so this query sees the same report.
                    cmd.CommandText = SelectAbortedFlagSQL;                   
                    using (var rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            // If no Report row matches, Read returns false and ReportStatus keeps
                            // its default value.
                            result.ReportStatus = (SharedCS.Counters.ReportStatus)Convert.ToInt32(rdr["ReportStatus"]);
                        }
                    }

                    cmd.CommandText = SelectBeforeAndAfterTotalsSQL;                   
                    using (var rdr = cmd.ExecuteReader())
                    {
                        // SUM over no Totals rows is NULL: the reclaimed space stays 0.
                        if (rdr.Read() && !rdr.IsDBNull(0))
                        {
                            var before = Convert.ToUInt64(rdr["SUM(BeforeSize)"]);
                            var after = Convert.ToUInt64(rdr["SUM(AfterSize)"]);
                            // Example: SUM(BeforeSize) 5,000,000 and SUM(AfterSize) 3,000,000 give
                            // 2,000,000 reclaimed bytes.
                            result.ReclaimedSpace = before - after;
                        }
                    }

                    cmd.CommandText = $"SELECT MailboxStatusID FROM Mailbox WHERE ReportID = @ReportID";
                    cmd.Parameters.AddWithValue("@ReportID", reportID);

                    var mailboxStatuses = new List<string>();
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var ms = rdr["MailboxStatusID"].ToString();
                            mailboxStatuses.Add(ms);
                        }
                    }
                    // Both flags start true and can only be cleared: noImpersonation survives only
                    // if every mailbox failed with ErrorNoImpersonationRights, and noOneProcessed
                    // survives only if no mailbox is Completed. With no mailboxes at all, both
                    // stay true.
                    var noImpersonation = true;
                    var noOneProcessed = true;
                    // Example: statuses ErrorNoImpersonationRights then Completed clear both
                    // flags; ErrorNoImpersonationRights twice leaves NoMailboxImpersonated true
                    // and NoMailboxProcessed true.
                    foreach (var ms in mailboxStatuses)
                    {
                        if (noImpersonation && ms != "ErrorNoImpersonationRights")
                        {
                            noImpersonation = false;
                        }
                        if (noOneProcessed && ms == "Completed")
                        {
                            noOneProcessed = false;
                        }
                    }
                    result.NoMailboxImpersonated = noImpersonation;
                    result.NoMailboxProcessed = noOneProcessed;
                }
                return result;
            });
        }

        /// <summary>
        /// Tables must exist before seeding, and FileType must exist before IsDBInitialized counts
        /// it; the four seeding steps then each run in their own transaction.
        /// </summary>
        public void CreateAndInitDBIfRequired()
        {
            CreateTablesIfRequired();
            if (!IsDBInitialized())
            {
                InitializeFileTypes();
                InitializeErrorTypes();
                InitializeMailboxStatus();
                InitializeItemCounterTypes();
            }
        }

        /// <summary>
        /// Ensures the schema and lookup rows exist before querying, so it works on a brand-new
        /// database file and returns an empty list there.
        /// </summary>
        public List<ReportListItem> GetReportsList()
        {
            CreateAndInitDBIfRequired();
            return UseNewOrPersistentConnectionTo((SQLiteConnection conn) =>
            {
                var result = new List<ReportListItem>();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = SelectReportsSQL;  

                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var listItem = new ReportListItem();
                            // CompletedDateTime is stored as text and returned unparsed, in
                            // whatever form the report was written.
                            listItem.CompletedDateTime = rdr["CompletedDateTime"].ToString();
                            listItem.ReportID = Convert.ToInt64(rdr["ReportID"]);
                            result.Add(listItem);
                        }
                    }
                }
                return result;
            });
        }
    }
}
