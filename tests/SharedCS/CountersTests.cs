/*
 * Tests the enums that the counters, mailbox statuses and stored report codes depend on. Several
 * enum members are aliases sharing one value, and the tests check which report name each
 * scanner-side name resolves to, by parsing names or reading fields through reflection. They also
 * check that file extensions from attachment names map to supported file types.
 */
using System;
using System.Linq;
using NXActiveDirectory;
using SharedCS.Counters;
using Xunit;

namespace BackEnd.Tests.SharedCS
{
    public class CountersTests
    {
        /// <summary>The report database's item-counter types, in order (DBHelper's seed).</summary>
        private static readonly string[] ReportItemCounterTypes =
            { "itemsIgnored", "itemsUnread", "itemsNotOldEnough", "itemsAlreadyOptimised", "itemsCandidate", "itemsError" };

        /// <summary>
        /// The extension is the last dotted part, lowercased and with its dot. No dot, or a
        /// trailing dot, gives "" and Unsupported.
        /// </summary>
        [Theory]
        [InlineData("Budget 2020.XLSX", ".xlsx", SupportedFileType.Type.Excel)]
        [InlineData("deck.v2.pptx", ".pptx", SupportedFileType.Type.PowerPoint)]
        [InlineData("notes.txt", ".txt", SupportedFileType.Type.Unsupported)]
        [InlineData("README", "", SupportedFileType.Type.Unsupported)]
        [InlineData("odd.", "", SupportedFileType.Type.Unsupported)]
        public void AttachmentNameGivesExtensionAndType(string name, string ext, SupportedFileType.Type type)
        {
            string canonical = SupportedFileType.GetCanonicalExtension(name);

            Assert.Equal(ext, canonical);
            Assert.Equal(type, SupportedFileType.FromExtension(canonical));
        }

        [Fact]
        public void SupportedTypesAreCountedUnderTheirKeysAndTheRestIsOneUnsupportedValue()
        {
            // Excluding Unsupported, the supported types' names are expected in this order.
            Assert.Equal(new[] { "Excel", "JPEG", "PDF", "PowerPoint", "TIFF", "Word", "ZIP" },
                Enum.GetValues(typeof(SupportedFileType.Type)).Cast<SupportedFileType.Type>()
                    .Where(t => t != SupportedFileType.Type.Unsupported).Select(t => t.ToString()));
            // NOT_SUPPORTED and NoExtension share Unsupported's value, so all three count as one.
            Assert.Equal(SupportedFileType.Type.Unsupported, SupportedFileType.Type.NOT_SUPPORTED);
            Assert.Equal(SupportedFileType.Type.Unsupported, SupportedFileType.Type.NoExtension);
        }

        [Fact]
        public void ItemCountersReadBackAreTheReportsSixTypes()
        {
            // Each member's ToString must give the report's counter name at the same position, so
            // these members share values with the report's six types.
            Assert.Equal(ReportItemCounterTypes, new[]
            {
                ItemCounterType.Type.Files, ItemCounterType.Type.Folders, ItemCounterType.Type.MAPI,
                ItemCounterType.Type.PublicFolders, ItemCounterType.Type.X400, ItemCounterType.Type.Exchange
            }.Select(t => t.ToString()));
            // The same six report names are expected from the mailbox-side names.
            Assert.Equal(ReportItemCounterTypes, new[]
            {
                ItemCounterType.Type.MAILBOX, ItemCounterType.Type.MAIL, ItemCounterType.Type.CALENDAR,
                ItemCounterType.Type.CONTACTS, ItemCounterType.Type.TASKS, ItemCounterType.Type.JOURNAL
            }.Select(t => t.ToString()));
        }

        [Theory]
        [InlineData("Unsupported", "itemsIgnored")]
        [InlineData("OtherSkipped", "itemsIgnored")]
        [InlineData("Unread", "itemsUnread")]
        [InlineData("EmailSkipped", "itemsUnread")]
        [InlineData("ItemSkippedDefault", "itemsNotOldEnough")]
        [InlineData("ItemSkippedAlreadyProcessed", "itemsAlreadyOptimised")]
        [InlineData("Read", "itemsCandidate")]
        [InlineData("ItemOptimized", "itemsCandidate")]
        [InlineData("ItemError", "itemsError")]
        public void EveryItemCountWrittenIsStoredUnderAReportType(string writtenAs, string key)
        {
            // Reads the member by name through reflection, so each written-as name from InlineData
            // is checked. The boxed enum value's ToString gives the stored name.
            object type = typeof(ItemCounterType.Type).GetField(writtenAs).GetValue(null);

            Assert.Equal(key, type.ToString());
        }

        [Fact]
        public void NewMailboxesAreUnprocessed()
        {
            // NoState is 0 and Unprocessed shares its value, so a new MailboxResult starts
            // Unprocessed.
            Assert.Equal(0, (int)MailboxStatus.NoState);
            Assert.Equal(MailboxStatus.NoState, MailboxStatus.Unprocessed);
            Assert.Equal(MailboxStatus.Unprocessed, new MailboxResult().Status);
        }

        [Theory]
        [InlineData("Success", "Completed")]
        [InlineData("ImpersonationFailed", "ErrorNoImpersonationRights")]
        [InlineData("AccessNotGrantedForMailbox", "ErrorNoImpersonationRights")]
        [InlineData("MailboxOrFoldersNotFound", "ErrorDoesNotExist")]
        [InlineData("MailboxStoreUnavailable", "ErrorUnsupportedExchangeLocation")]
        [InlineData("Aborted", "ErrorOther")]
        [InlineData("AccessIssueForMailboxOrFolder", "ErrorOther")]
        [InlineData("Skipped", "PartialOther")]
        [InlineData("ScanFatalException", "PartialOther")]
        public void FinishedMailboxesLeaveTheLoopAndAreReported(string scannerStatus, string reportStatus)
        {
            // Each scanner result must differ from NoState and Processing, and equal the listed
            // report status.
            var status = (MailboxStatus)Enum.Parse(typeof(MailboxStatus), scannerStatus);

            Assert.NotEqual(MailboxStatus.NoState, status);
            Assert.NotEqual(MailboxStatus.Processing, status);
            Assert.Equal((MailboxStatus)Enum.Parse(typeof(MailboxStatus), reportStatus), status);
        }

        [Fact]
        public void ReportedMailboxStatesAreDistinct()
        {
            string[] report = { "NotProcessed", "PartialCancelled", "Completed", "ErrorUnsupportedExchangeLocation",
                "ErrorNoImpersonationRights", "ErrorDoesNotExist", "ErrorOther", "PartialOther" };

            // The eight report names parse to eight distinct values, so no two of them collapse
            // into one.
            Assert.Equal(report.Length, report.Select(n => Enum.Parse(typeof(MailboxStatus), n)).Distinct().Count());
            // Processing shares its value with PartialCancelled.
            Assert.Equal(MailboxStatus.PartialCancelled, MailboxStatus.Processing);
        }

        [Fact]
        public void StoredErrorAndReportStatusNamesHaveValuesOfTheirOwn()
        {
            // Expects 19 distinct values among the error codes.
            Assert.Equal(19, Enum.GetValues(typeof(ErrorCodes.ErrorCode)).Cast<int>().Distinct().Count());
            // Every ReportStatus name has a value of its own: distinct values equal the name
            // count.
            Assert.Equal(Enum.GetNames(typeof(ReportStatus)).Length, Enum.GetValues(typeof(ReportStatus)).Cast<int>().Distinct().Count());
            // NotStarted is -1.
            Assert.Equal(-1, (int)ReportStatus.NotStarted);
        }
    }
}
