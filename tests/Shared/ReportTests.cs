/*
 * Tests the report store of DBHelper against a temporary SQLite file. Each test writes reports
 * through the Generate helpers, then reads them back as the dashboard list, the latest and
 * last-notified report IDs, and the per-report notification summary. The constructor sets
 * Connection.UseMemory and builds the schema before any test runs, and Dispose deletes the file.
 * Every generated report carries one PDF total of 500 bytes before and 300 after, so each report's
 * reclaimed space is 200.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NXActiveDirectory;
using NXExchangeShared.Scanner;
using NXExchangeShared.SQLiteDB;
using SharedCS.Counters;
using Xunit;

namespace BackEnd.Tests.Shared
{
    /// <summary>
    /// J8: the stored reports the dashboard lists, hides and notifies about, in a report database of its own.
    /// </summary>
    public sealed class ReportTests : IDisposable
    {
        /// <summary>
        /// Path.GetTempFileName creates an empty file. xUnit builds a new instance for each test,
        /// so each test gets a database file of its own.
        /// </summary>
        private readonly string _file = Path.GetTempFileName();
        private readonly DBHelper _db;

        public ReportTests()
        {
            Connection.UseMemory = true;
            _db = new DBHelper("Data Source=" + _file + ";Version=3;");
            // Creates the schema in the fresh file, because the tests query the tables straight
            // after construction.
            _db.CreateAndInitDBIfRequired();
        }

        public void Dispose()
        {
            File.Delete(_file);
        }

        /// <summary>
        /// Writes a report as ScanExchange.GenerateReportRecord does: its mailboxes, PDF totals of 500 bytes
        /// before and 300 after.
        /// </summary>
        private Report Generate(string completed, Func<Report, List<Mailbox>> mailboxes)
        {
            // Connection fields and the Success status are fixed, so reports differ only in
            // CompletedDateTime and mailboxes.
            var report = new Report
            {
                Name = "OptimiserApp", EWSURL = "file:///store", Host = "127.0.0.1:389", Username = "svc",
                CompletedDateTime = completed, AppVersion = "7.0", ReportStatus = (long)ReportStatus.Success
            };
            // The single PDF total gives 500 - 300 = 200, the ReclaimedSpace the first test
            // expects as 200UL.
            var totals = new List<Totals> { new Totals { Report = report, FileTypeID = "pdf", BeforSize = 500, AfterSize = 300, Count = 2 } };
            // The mailbox list is built from this report object, so each Mailbox refers to it.
            // Every other list passed to GenerateReport is empty.
            _db.GenerateReport(new List<Report> { report }, mailboxes(report), totals, new List<Unsupported>(), new List<SkippedFileError>(),
                new List<NXExchangeShared.SQLiteDB.Settings>(), new List<FTSettings>(), new List<SelectedExts>(), new List<ItemCounter>());
            // Callers read ReportID from the returned object to find the stored row.
            return report;
        }

        private Report Generate(string completed, params string[] statuses)
        {
            // Builds one mailbox per status string, named "<status>@example.local" with that
            // status as MailboxStatusID. With no statuses, the report has no mailboxes, as in the
            // last InlineData case.
            return Generate(completed, report => statuses.Select(s => new Mailbox { Report = report, Name = s + "@example.local", MailboxStatusID = s }).ToList());
        }

        [Fact]
        public void ReportsAreListedHiddenAndNotified()
        {
            // Two accounts are followed by two MoveNext results, Completed and
            // ErrorNoImpersonationRights. The later assertion expects this report to count one
            // mailbox.
            var accounts = new ActiveDirectoryNameListDB();
            accounts.InitialiseAccountList(new[] { "ann@example.local", "bob@example.local" });
            accounts.MoveNext(MailboxStatus.NoState, new MailboxResult { Status = MailboxStatus.Completed });
            accounts.MoveNext(MailboxStatus.NoState, new MailboxResult { Status = MailboxStatus.ErrorNoImpersonationRights });
            // An empty database gives 0 as the latest report ID.
            Assert.Equal(0, _db.GetLatestReportID());
            Report first = Generate("2024-05-01 10:00", report => new ConvertCounters().convertAccountsToMailboxes(accounts, report));
            Report second = Generate("2024-05-02 10:00", "Completed", "Completed");

            // The list comes back newest first: the report completed on 05-02 precedes the one
            // from 05-01.
            Assert.Equal(new[] { second.ReportID, first.ReportID }, _db.GetReportsList().Select(r => r.ReportID));
            Assert.Equal("2024-05-02 10:00", _db.GetReportsList()[0].CompletedDateTime);
            // Nothing has been notified yet, which reads as 0.
            Assert.Equal(0, _db.GetLastNotifiedReportId());

            // The deleted report leaves the list, but its row still answers GetLatestReportID and
            // GetReportNotificationData below.
            _db.DeleteReports(new List<long> { second.ReportID });
            _db.SetLastNotifiedReportId(first.ReportID);
            // The second call replaces the first, so the stored value is second.ReportID.
            _db.SetLastNotifiedReportId(second.ReportID);

            Assert.Equal(new[] { first.ReportID }, _db.GetReportsList().Select(r => r.ReportID));
            Assert.Equal(second.ReportID, _db.GetLatestReportID());
            Assert.Equal(second.ReportID, _db.GetLastNotifiedReportId());
            ReportNotificationData hidden = _db.GetReportNotificationData(second.ReportID);
            Assert.Equal(2, hidden.NumMailboxes);
            ReportNotificationData data = _db.GetReportNotificationData(first.ReportID);
            // The first report expects 1 mailbox, 200 bytes reclaimed (500 - 300), Success, and
            // neither "none" flag set.
            Assert.Equal(new object[] { 1, 200UL, ReportStatus.Success, false, false },
                new object[] { data.NumMailboxes, data.ReclaimedSpace, data.ReportStatus, data.NoMailboxProcessed, data.NoMailboxImpersonated });
        }

        [Theory]
        [InlineData(true, true, "ErrorNoImpersonationRights", "ErrorNoImpersonationRights")]
        [InlineData(true, false, "ErrorNoImpersonationRights", "ErrorOther")]
        [InlineData(false, false, "PartialCancelled", "Completed")]
        [InlineData(true, true)]
        public void NotificationFlagsFollowTheMailboxStatuses(bool noneProcessed, bool noneImpersonated, params string[] statuses)
        {
            ReportNotificationData data = _db.GetReportNotificationData(Generate("2024-05-03 10:00", statuses).ReportID);

            Assert.Equal(noneProcessed, data.NoMailboxProcessed);
            Assert.Equal(noneImpersonated, data.NoMailboxImpersonated);
        }

        [Fact]
        public void AnUnknownReportHasNoNotificationData()
        {
            ReportNotificationData data = _db.GetReportNotificationData(999);

            Assert.Equal(new object[] { 0, 0UL, true, true }, new object[] { data.NumMailboxes, data.ReclaimedSpace, data.NoMailboxProcessed, data.NoMailboxImpersonated });
        }
    }
}
