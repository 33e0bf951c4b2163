using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using BackEnd.Tests.Support;
using BellaLix;
using Microsoft.Exchange.WebServices.Data;
using NXExchangeScannerFramework;
using NXExchangeShared.Credentials;
using NXExchangeShared.ElapsedTime;
using NXExchangeShared.Scanner;
using NXExchangeShared.SQLiteDB;
using NXExchangeShared.StateModel;
using SharedCS.Counters;

namespace BackEnd.Tests.Scanner
{
    /// <summary>
    /// Joins the scanner as SvcThreadWorker does, over the in-memory state database. Only what the service gets
    /// from outside comes from the tests: the store, the credentials, the settings rows and the account list.
    /// </summary>
    internal static class ScanRig
    {
        public static SQLiteConnection State
        {
            get
            {
                Connection.UseMemory = true;
                return Connection.GetConnection();
            }
        }

        /// <summary>
        /// Clears the scan state through the program's own resets, writes the settings rows as the dashboard
        /// does (optimise after 7 days; hidden content after 1 month when on) and the account list.
        /// </summary>
        public static void Reset(bool hiddenContent, string extensions, params string[] mailboxes)
        {
            Exec("DELETE FROM [Config].[Settings]; DELETE FROM [Config].[FileTypeSettings]; DELETE FROM [Config].[SelectedExtensions]; " +
                "INSERT INTO [Config].[FileTypeSettings] VALUES (0, 0, 7); " +
                "INSERT INTO [Config].[Settings] VALUES (1, 2, 75, 1, 2, 75, 75, @h, @h, @h, @h, @h, 1, 500000)", hiddenContent ? 1 : 0);
            foreach (string extension in extensions.Split(' '))
            {
                Exec("INSERT INTO [Config].[SelectedExtensions] VALUES (@h)", extension);
            }
            new ItemIdListDB().Reset();
            new ScanStateCountersBaseDB().Clear();
            Elapsed().Reset();
            new ActiveDirectoryNameListDB().InitialiseAccountList(mailboxes);
        }

        public static void Exec(string sql, object value = null)
        {
            using (SQLiteCommand cmd = State.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@h", value);
                cmd.ExecuteNonQuery();
            }
        }

        public static ElapsedTimeManager Elapsed()
        {
            return new ElapsedTimeManager(new ElapsedTimePersistDB(), new UTCNowProvider());
        }

        /// <summary>
        /// A scanner made as SvcThreadWorker.DoWork makes it, with the given visitor (null: the optimiser visitor)
        /// and ExchangeURL (null: the store's).
        /// </summary>
        public static ScanExchange Scanner(MailboxStore store, INXItemVisitor visitor = null, Handler handler = null, string url = null)
        {
            CredentialsModel credentials = new CredentialsModel(false)
            {
                ExchangeCredentials = new WebCredentials(MailboxStore.User, MailboxStore.Password, string.Empty),
                EwsUrl = url ?? store.Url, Host = "127.0.0.1", EwsUsername = MailboxStore.User
            };
            ActiveDirectoryNameListDB accounts = new ActiveDirectoryNameListDB();
            PersistedSettingsDB settings = new PersistedSettingsDB();
            PersistedFileTypesDB fileTypes = new PersistedFileTypesDB();
            if (visitor == null)
            {
                NXItemOptimizerVisitor optimiser = new NXItemOptimizerVisitor();
                optimiser.SetSettings(settings, fileTypes);
                visitor = optimiser;
            }
            ElapsedTimeManager elapsed = Elapsed();
            return new ScanExchange(handler ?? new Handler(), credentials, credentials, accounts, accounts, visitor, new ItemIdListDB(),
                new ScanStateCountersBaseDB(), new UserAbortGenerateReportFlagDB(), true,
                new[] { ItemExtendedPropertyUtilities.NXOptExtendedPropertyDefinition }, settings, fileTypes, elapsed, elapsed);
        }

        /// <summary>
        /// DoWork, then Finished with the report location and any exception, as SvcThreadWorker does.
        /// </summary>
        public static Exception Run(ScanExchange scanner)
        {
            Exception thrown = null;
            try
            {
                scanner.DoWork();
            }
            catch (Exception ex)
            {
                thrown = ex;
            }
            bool reportError;
            scanner.Finished(ReportLocator.ReportLocation, global::SharedCS.AssemblyProperties.GetVersion(), thrown, out reportError);
            return thrown;
        }

        public static long LatestReportId()
        {
            using (DBHelper helper = new DBHelper(ReportLocator.ReportLocation))
            {
                helper.CreateAndInitDBIfRequired();
            }
            return long.Parse(Report("SELECT IFNULL(MAX(ReportID), 0) FROM Report", 0)[0]);
        }

        /// <summary>
        /// Rows of a query on the report database, each row's columns joined by '|'.
        /// </summary>
        public static List<string> Report(string sql, long reportId)
        {
            using (SQLiteConnection conn = new SQLiteConnection(ReportLocator.ReportLocation))
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@id", reportId);
                List<string> rows = new List<string>();
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader[i]))));
                    }
                }
                return rows;
            }
        }
    }

    /// <summary>
    /// The caller's state-change handler (the service's is a stub): remembers the finished statuses.
    /// </summary>
    internal class Handler : IStateChangeHandler
    {
        public List<ReportStatus> FinishedWith = new List<ReportStatus>();
        public Action<int> OnMailbox = m => { };

        public void Finished(ReportStatus enumReportStatus, int totalAccounts, ulong recoveredSpace, bool noMailboxesProcessed, bool noMailboxesImpersonated, bool DBUpdated)
        {
            FinishedWith.Add(enumReportStatus);
        }

        public void MailboxBeingScanned(int currentMailboxBeingScanned0based, int totalMailboxes, bool showRecoveredSpace, ulong recoveredSpace)
        {
            OnMailbox(currentMailboxBeingScanned0based);
        }

        public void Finished() { }
        public void Finishing() { }
        public void MailboxesFound() { }
        public void Scanning() { }
        public void Pausing(int currentMailboxBeingScanned0based, int totalMailboxes, bool showRecoveredSpace, ulong recoveredSpace) { }
        public void Paused(int currentMailboxBeingScanned0based, int totalMailboxes, bool showRecoveredSpace, ulong recoveredSpace) { }
        public void Resume() { }
        public void QuitAppWhenFinished() { }
        public void ConnectedNotActivated() { }
        public void Activating() { }
    }
}
