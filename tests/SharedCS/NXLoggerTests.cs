/*
 * Tests NXLogger against the log file that MailboxStore.ReadLog reads. Each test logs a
 * GUID-tagged message, then checks GetLastMessage and the text read from the start of the log.
 */
using System;
using BackEnd.Tests.Support;
using SharedCS;
using Xunit;

namespace BackEnd.Tests.SharedCS
{
    public class NXLoggerTests
    {
        [Fact]
        public void EntryHasTimeLevelAndMessageAndIsTheLastMessage()
        {
            // The GUID makes the message unique in a log shared by earlier runs.
            string msg = "Service starting up " + Guid.NewGuid();

            NXLogger.LogInfo(msg);

            Assert.Equal(msg, NXLogger.GetLastMessage());
            // Multiline anchors match one whole line: a timestamp with milliseconds, "INFO" padded
            // with two spaces, the message, and an optional CR.
            Assert.Matches(@"(?m)^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} INFO  " + msg + "\r?$", MailboxStore.ReadLog(0));
        }

        [Fact]
        public void ExceptionEntryHasTypeMessageStackAndCallersMessageAndContext()
        {
            string id = Guid.NewGuid().ToString();
            try
            {
                throw new InvalidOperationException("boom " + id);
            }
            catch (Exception ex)
            {
                // The logged text is expected to start with the caller's message and context
                // joined by a space, and the log to show it at FATAL.
                NXLogger.LogException(ex, true, "Failed to optimize attachment.", "UPN: a@b " + id);
            }

            string last = NXLogger.GetLastMessage();
            Assert.StartsWith("Failed to optimize attachment. UPN: a@b " + id, last);
            Assert.Contains("System.InvalidOperationException: boom " + id, last);
            // The stack trace includes this test method's name.
            Assert.Contains(nameof(ExceptionEntryHasTypeMessageStackAndCallersMessageAndContext), last);
            Assert.Contains(" FATAL Failed to optimize attachment. UPN: a@b " + id, MailboxStore.ReadLog(0));
            Assert.Contains(last, MailboxStore.ReadLog(0));
        }
    }
}
