/*
 * Runs the Exchange scanner end to end against a file-backed mailbox store, where each item is a
 * folder holding an item.txt of properties plus its attachment files, and checks both the mail
 * left behind and the report rows written. Each test calls ScanRig.Reset with a flag, the selected
 * extensions and the accounts, builds items through MailboxStore, runs a scanner from
 * ScanRig.Scanner and then queries Report, Mailbox, ItemCounter, Totals and other tables by report
 * id. Each finished run adds one report, so tests note LatestReportId beforehand and expect the
 * next id. RunHeldAt lets a test act while the scan is blocked reading a chosen attachment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BackEnd.Tests.Optimizer;
using BackEnd.Tests.Support;
using BellaLix;
using Microsoft.Exchange.WebServices.Data;
using NXActiveDirectory;
using NXExchangeScannerFramework;
using NXExchangeShared.Scanner;
using SharedCS;
using SharedCS.Counters;
using Xunit;
using static BackEnd.Tests.Support.MailboxStore;

namespace BackEnd.Tests.Scanner
{
    /// <summary>
    /// J1, J2, J12: ScanExchange as the service joins it, over the Exchange, engine and tag codec stand-ins.
    /// </summary>
    public class ScanJobTests : IDisposable
    {
        private const string Ann = "ann@example.local", Bob = "bob@example.local";
        /// <summary>
        /// Read, and dated long past, so an item with only these properties passes the read and age
        /// checks.
        /// </summary>
        private const string ReadOld = "IsRead: true\nSent: 2020-01-01 09:00\nReceived: 2020-01-01 09:01\n";
        /// <summary>
        /// Jpeg is 55 bytes and loses 26 when its metadata may go; Pdf is 16 ASCII bytes.
        /// </summary>
        private static readonly byte[] Jpeg = OptimizerTests.JpegWithExif(), Pdf = Encoding.ASCII.GetBytes("%PDF-1.4 figures");
        /// <summary>
        /// A new store per test, disposed along with the test instance.
        /// </summary>
        private readonly MailboxStore _store = new MailboxStore();

        public void Dispose()
        {
            _store.Dispose();
        }

        /// <summary>
        /// Each row comes back with its fields joined by a vertical bar, and the rows are joined
        /// here by spaces.
        /// </summary>
        private static string Rows(string sql, long reportId)
        {
            return string.Join(" ", ScanRig.Report(sql, reportId));
        }

        private static string ItemCounters(long reportId)
        {
            // Only nonzero counters, ordered by type, giving for example itemsCandidate|3
            // itemsUnread|1.
            return Rows("SELECT ItemCounterTypeID, ItemCount FROM ItemCounter WHERE ReportID=@id AND ItemCount>0 ORDER BY 1", reportId);
        }

        private static string Text(string itemDir)
        {
            return File.ReadAllText(Path.Combine(itemDir, "item.txt"));
        }

        /// <summary>
        /// Runs the scan on a thread of its own, as the service's worker does, holding it at the FIFO attachment.
        /// </summary>
        private static Exception RunHeldAt(ScanExchange scanner, string fifo, Action whileHeld)
        {
            Exception thrown = null;
            long log = LogLength();
            Thread scan = new Thread(() =>
            {
                try
                {
                    // Both a returned exception and a thrown one end up in thrown, which is read
                    // only after the join.
                    thrown = ScanRig.Run(scanner);
                }
                catch (Exception ex)
                {
                    thrown = ex;
                }
            }) { IsBackground = true };
            scan.Start();
            Gate(fifo, log, whileHeld);
            // Fails the test after a minute instead of hanging if the held scan never ends; the
            // background flag keeps a stuck thread from holding the process open.
            Assert.True(scan.Join(60000));
            return thrown;
        }

        [Fact]
        public void OptimiseRunReplacesTagsCountsReportsAndResetsThenSkipsTaggedItems()
        {
            ScanRig.Reset(true, "jpg pdf", Ann, Bob, "nobody@example.local");
            // photos mixes an optimisable JPEG, a PDF, a seven-byte broken JPEG, an unsupported
            // text file, a spreadsheet and an item attachment.
            string photos = _store.Item(Ann, "Inbox", "photos", ReadOld + "Attachment: photo.jpg\nAttachment: report.pdf\nAttachment: bad.jpg\n" +
                "Attachment: notes.txt\nAttachment: sheet.xlsx\nItemAttachment: fwd.eml", F("photo.jpg", Jpeg), F("report.pdf", Pdf),
                F("bad.jpg", new byte[] { 0xFF, 0xD8, 0xFF, 0xE1, 0x40, 0x00, 1 }), F("notes.txt", "notes"), F("sheet.xlsx", "PK sheet"), F("fwd.eml", "Subject: fwd"));
            // young is read but dated -10, so on the first run its JPEG is tagged yet kept whole.
            string young = _store.Item(Ann, "Inbox", "young", "IsRead: true\nSent: -10\nReceived: -10\nAttachment: photo.jpg", F("photo.jpg", Jpeg));
            // These four items (unread, recent, text-only and in Deleted Items) must come out with
            // their item.txt unchanged.
            string[] untouched =
            {
                _store.Item(Ann, "Inbox", "unread", "IsRead: false\nSent: 2020-01-01 09:00\nAttachment: a.pdf", F("a.pdf", Pdf)),
                _store.Item(Ann, "Inbox", "recent", "IsRead: true\nSent: -30\nReceived: -1\nAttachment: a.pdf", F("a.pdf", Pdf)),
                _store.Item(Ann, "Inbox", "text", ReadOld + "Attachment: a.txt", F("a.txt", "text")),
                _store.Item(Bob, "Deleted Items", "gone", ReadOld + "Attachment: a.pdf", F("a.pdf", Pdf)),
            };
            string quote = _store.Item(Bob, "Sent Items", "quote", ReadOld + "Attachment: quote.pdf", F("quote.pdf", Pdf));
            string[] before = untouched.Select(Text).ToArray();
            long previous = ScanRig.LatestReportId();
            Handler handler = new Handler();

            // A null result means the scan threw nothing.
            Assert.Null(ScanRig.Run(ScanRig.Scanner(_store, null, handler)));

            var attachments = Attachments(photos);
            // fwd.eml is an item attachment, so it is not among the file attachments and stays
            // listed in item.txt.
            Assert.Equal(new[] { "bad.jpg", "notes.txt", "photo.jpg", "report.pdf", "sheet.xlsx" }, attachments.Keys.OrderBy(k => k));
            Assert.Equal(Jpeg.Length - 26, attachments["photo.jpg"].Length);
            Assert.Equal(Pdf, attachments["report.pdf"]);
            // The broken JPEG is left at its seven bytes.
            Assert.Equal(7, attachments["bad.jpg"].Length);
            Assert.Contains("ItemAttachment: fwd.eml", Text(photos));
            Assert.Contains("\"HiddenContentRemoved\":true", Tag(photos));
            Assert.Equal(Jpeg, Attachments(young)["photo.jpg"]);
            Assert.Contains("\"HiddenContentRemoved\":false", Tag(young));
            Assert.NotNull(Tag(quote));
            Assert.Equal(before, untouched.Select(Text));

            long report = ScanRig.LatestReportId();
            Assert.Equal(previous + 1, report);
            Assert.Equal(ReportStatus.Success, Assert.Single(handler.FinishedWith));
            // ReportStatus 2 is what every successful run in these tests records.
            Assert.Equal("2|OptimiserApp|" + MailboxStore.User, Rows("SELECT ReportStatus, Name, Username FROM Report WHERE ReportID=@id", report));
            Assert.Equal(Ann + "|Completed " + Bob + "|Completed nobody@example.local|ErrorOther",
                Rows("SELECT Name, MailboxStatusID FROM Mailbox WHERE ReportID=@id ORDER BY 1", report));
            // The candidates are photos, young and quote; recent is not old enough and unread is
            // unread.
            Assert.Equal("itemsCandidate|3 itemsIgnored|1 itemsNotOldEnough|1 itemsUnread|1", ItemCounters(report));
            // Worked numbers: jpeg before is 55 + 55 + 7 = 117 for photo, young's photo and
            // bad.jpg, and after is 29 + 55 + 7 = 91. Both PDFs stay at 16 bytes, giving 32, and
            // the spreadsheet is 8.
            Assert.Equal("excel|8|8|1 jpeg|91|117|3 pdf|32|32|2", Rows("SELECT FileTypeID, AfterSize, BeforeSize, Count FROM Totals WHERE ReportID=@id AND Count>0 ORDER BY 1", report));
            // notes.txt, five bytes, is the only unsupported file counted; the text item's a.txt
            // is not.
            Assert.Equal("txt|5|1", Rows("SELECT Extension, Size, Count FROM Unsupported WHERE ReportID=@id", report));
            Assert.Equal("1|1|500000 0|7 jpg pdf", Rows("SELECT HidContRemoveHidCont, HidContOlderThan, JPEGMinPixelSize FROM Settings WHERE ReportID=@id", report) + " " +
                Rows("SELECT IncludeFilesInZip, ImgOptOlderThan FROM FileTypesSettings WHERE ReportID=@id", report) + " " +
                Rows("SELECT Extension FROM SelectedExts WHERE ReportID=@id ORDER BY 1", report));
            // A finished run clears the account list, the pending item ids and the running totals.
            Assert.Equal(0, new ActiveDirectoryNameListDB().NumAccounts);
            Assert.True(new ItemIdListDB().IsEmpty());
            Assert.Equal(0, new ScanStateCountersBaseDB().TotalItemCount.Count);

            // Second run (the dashboard lists the mailboxes again): tagged items count as already processed,
            // except the young one, now old enough for its hidden content to go.
            File.WriteAllText(Path.Combine(young, "item.txt"), Regex.Replace(Text(young), "(Sent|Received): .*", "$1: 2020-01-01 09:00"));
            // The first run emptied the account list, so it is filled again before the second
            // scan.
            new ActiveDirectoryNameListDB().InitialiseAccountList(new[] { Ann, Bob });
            ScanRig.Run(ScanRig.Scanner(_store));

            Assert.Equal(Jpeg.Length - 26, Attachments(young)["photo.jpg"].Length);
            Assert.Contains("\"HiddenContentRemoved\":true", Tag(young));
            // The second run is report previous + 2: photos and quote are already tagged, and
            // young is the one candidate.
            Assert.Equal("itemsAlreadyOptimised|2 itemsCandidate|1 itemsIgnored|1 itemsNotOldEnough|1 itemsUnread|1", ItemCounters(previous + 2));
        }

        [Fact]
        public void PausedScanStopsWithoutReportAndANewScannerCarriesOnAndReportsOnce()
        {
            ScanRig.Reset(false, "jpg pdf", Ann, Bob);
            string[] items =
            {
                _store.Item(Ann, "Inbox", "a", ReadOld + "Attachment: a.pdf", F("a.pdf", Pdf)),
                _store.Item(Ann, "Inbox", "b", ReadOld + "Attachment: b.jpg", F("b.jpg", (byte[])null)),
                _store.Item(Ann, "Inbox", "c", ReadOld + "Attachment: c.pdf", F("c.pdf", Pdf)),
                _store.Item(Bob, "Inbox", "d", ReadOld + "Attachment: d.pdf", F("d.pdf", Pdf)),
            };
            string fifo = Path.Combine(items[1], "b.jpg");
            long previous = ScanRig.LatestReportId();
            Handler first = new Handler();
            ScanExchange scanner = ScanRig.Scanner(_store, null, first);

            // Pause arrives (as from the service's OnStop) while the scan is reading b's attachment.
            Assert.Null(RunHeldAt(scanner, fifo, scanner.Pause));

            // Paused means no report, no finish callback and b and d left untagged, while the
            // pending item ids and Ann's Processing status are kept for the next scanner.
            Assert.True(scanner.IsPaused());
            Assert.Empty(first.FinishedWith);
            Assert.Equal(previous, ScanRig.LatestReportId());
            Assert.Null(Tag(items[1]));
            Assert.Null(Tag(items[3]));
            Assert.False(new ItemIdListDB().IsEmpty());
            Assert.Equal(MailboxStatus.Processing, new ActiveDirectoryNameListDB().GetFirstUnprocessedAccount().EnumStatus);

            // The FIFO is replaced by a real JPEG so the resumed scan can read b.
            File.Delete(fifo);
            File.WriteAllBytes(fifo, Jpeg);
            Handler second = new Handler();
            Assert.Null(ScanRig.Run(ScanRig.Scanner(_store, null, second)));

            Assert.All(items, i => Assert.NotNull(Tag(i)));
            Assert.Equal(ReportStatus.Success, Assert.Single(second.FinishedWith));
            Assert.Equal(previous + 1, ScanRig.LatestReportId());
            // The single report counts all four candidates, including those handled before the
            // pause.
            Assert.Equal("itemsCandidate|4", ItemCounters(previous + 1));
            Assert.Equal(Ann + "|Completed " + Bob + "|Completed", Rows("SELECT Name, MailboxStatusID FROM Mailbox WHERE ReportID=@id ORDER BY 1", previous + 1));
        }

        [Fact]
        public void ScanOnlyRunCountsItemsAndAttachmentsByTypeAndChangesNoMail()
        {
            ScanRig.Reset(false, "jpg pdf", Ann);
            string[] items =
            {
                _store.Item(Ann, "Inbox", "photos", ReadOld + "Attachment: photo.jpg\nAttachment: report.pdf\nAttachment: notes.txt\nItemAttachment: fwd.eml",
                    F("photo.jpg", Jpeg), F("report.pdf", Pdf), F("notes.txt", "notes"), F("fwd.eml", "Subject: fwd")),
                _store.Item(Ann, "Inbox", "unread", "IsRead: false\nAttachment: a.pdf", F("a.pdf", Pdf)),
                _store.Item(Ann, "Inbox", "text", ReadOld + "Attachment: a.txt", F("a.txt", "text")),
                _store.Item(Ann, "Contacts", "card", "Kind: Contact\nAttachment: a.pdf", F("a.pdf", Pdf)),
            };
            string[] before = items.Select(Text).ToArray();
            long previous = ScanRig.LatestReportId();

            // Passing a counting visitor makes this a scan-only run, reported under the ScanApp
            // name.
            Assert.Null(ScanRig.Run(ScanRig.Scanner(_store, new NXItemCounterVisitor())));

            Assert.Equal(before, items.Select(Text));
            Assert.Equal(Jpeg, Attachments(items[0])["photo.jpg"]);
            long report = ScanRig.LatestReportId();
            Assert.Equal(previous + 1, report);
            Assert.Equal("2|ScanApp", Rows("SELECT ReportStatus, Name FROM Report WHERE ReportID=@id", report));
            // unread is unread; text and the contact card are the two ignored items.
            Assert.Equal("itemsCandidate|1 itemsIgnored|2 itemsUnread|1", ItemCounters(report));
            Assert.Equal("jpeg|1 pdf|1", Rows("SELECT FileTypeID, Count FROM Totals WHERE ReportID=@id AND Count>0 ORDER BY 1", report));
            Assert.Equal("txt|5|1", Rows("SELECT Extension, Size, Count FROM Unsupported WHERE ReportID=@id", report));
        }
    
        [Theory]
        [InlineData("507", false, null)]
        [InlineData("507", true, "ExchangeChangedState")]
        [InlineData("ErrorItemNotFound", false, null)]
        public void FailedUpdateLeavesTheOriginalsAndStopsTheRunOnlyIfTheItemChanged(string fail, bool changeWhileHeld, string fatal)
        {
            ScanRig.Reset(false, "pdf", Ann);
            string item = _store.Item(Ann, "Inbox", "x", ReadOld + "Fail: " + fail + "\nAttachment: held.pdf\nAttachment: a.pdf",
                F("held.pdf", (byte[])null), F("a.pdf", Pdf));
            long previous = ScanRig.LatestReportId();
            Handler handler = new Handler();

            Exception thrown = RunHeldAt(ScanRig.Scanner(_store, null, handler), Path.Combine(item, "held.pdf"),
                () => File.AppendAllText(Path.Combine(item, "item.txt"), changeWhileHeld ? "ConversationId: moved\n" : ""));

            Assert.Equal(fatal, (thrown as NXPowerLiteFatalException)?.FatalExepctionType.ToString());
            // In every case both attachments stay listed, a.pdf keeps its bytes and no tag is
            // written, yet a report is still made.
            Assert.Equal(new[] { "Attachment: held.pdf", "Attachment: a.pdf" }, File.ReadAllLines(Path.Combine(item, "item.txt")).Where(l => l.StartsWith("Attachment")));
            Assert.Equal(Pdf, File.ReadAllBytes(Path.Combine(item, "a.pdf")));
            Assert.Null(Tag(item));
            Assert.Equal(previous + 1, ScanRig.LatestReportId());
            Assert.Equal(fatal == null, "2" == Rows("SELECT ReportStatus FROM Report WHERE ReportID=@id", previous + 1));
            Assert.Equal(fatal == null ? "itemsError|1" : "", ItemCounters(previous + 1));
            Assert.Equal(Ann + (fatal == null ? "|Completed" : "|PartialOther"), Rows("SELECT Name, MailboxStatusID FROM Mailbox WHERE ReportID=@id", previous + 1));
        }

        [Fact]
        public void AScanThatFailsBeforeTheMailboxesIsReportedAsAnError()
        {
            ScanRig.Reset(false, "pdf", Ann);
            Handler handler = new Handler();

            // With an empty fourth argument the run fails before any mailbox, and the handler is
            // still told once, with Error.
            ScanRig.Run(ScanRig.Scanner(_store, null, handler, ""));

            Assert.Equal(ReportStatus.Error, Assert.Single(handler.FinishedWith));
        }

        [Fact]
        public void AnAttachmentThatCannotBeDownloadedIsNotOptimised()
        {
            // No accounts are needed, because this test calls the optimiser directly rather than
            // through a scan.
            ScanRig.Reset(false, "pdf");
            string item = _store.Item(Ann, "Inbox", "x", ReadOld + "Attachment: a.pdf", F("a.pdf", Pdf));
            var service = new ExchangeService(ExchangeVersion.Exchange2010_SP1)
            {
                Url = new Uri(_store.Url), Credentials = new WebCredentials(MailboxStore.User, MailboxStore.Password, string.Empty),
                ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, Ann)
            };
            // The item id is the item's folder path relative to the store root.
            Item bound = Item.Bind(service, new ItemId(item.Substring(_store.Root.Length + 1)), new PropertySet(BasePropertySet.FirstClassProperties));
            // Pointing the bound item's service at an address that does not exist makes the
            // attachment download fail.
            service.Url = new Uri(_store.Url + "-unreachable");
            var remove = new List<Microsoft.Exchange.WebServices.Data.Attachment>();
            string name;
            ulong before, after;
            ErrorCodes.ErrorCode error;

            using (var temp = new TempFileManager(new ContextInfo()))
            {
                // The request error propagates, nothing is queued for removal and the item keeps
                // its single attachment.
                Assert.Throws<ServiceRequestException>(() => new ExchangeOptimiser().OptimizeAttachment(temp, bound.Attachments[0], bound, new PersistedSettingsDB(),
                    new PersistedFileTypesDB(), DateTime.Now, new ContextInfo(), ref remove, out name, out before, out after, out error));
            }
            Assert.Empty(remove);
            Assert.Equal(1, bound.Attachments.Count);
        }

        /// <summary>
        /// No folder gives ErrorOther, an Archive folder alone gives ErrorDoesNotExist, and a Top
        /// of Information Store folder gives Completed.
        /// </summary>
        [Theory]
        [InlineData(null, "ErrorOther")]
        [InlineData("Archive", "ErrorDoesNotExist")]
        [InlineData("Top of Information Store", "Completed")]
        public void MailboxStatusFollowsTheServersAnswerForItsFolders(string folder, string status)
        {
            ScanRig.Reset(false, "pdf", Ann);
            if (folder != null)
            {
                Directory.CreateDirectory(Path.Combine(_store.Root, Ann, folder));
            }
            long previous = ScanRig.LatestReportId();

            ScanRig.Run(ScanRig.Scanner(_store));

            Assert.Equal(Ann + "|" + status, Rows("SELECT Name, MailboxStatusID FROM Mailbox WHERE ReportID=@id", previous + 1));
        }
    }
}
