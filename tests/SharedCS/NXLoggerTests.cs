using System;
using System.IO;
using SharedCS;
using Xunit;

namespace BackEnd.Tests.SharedCS
{
    public class NXLoggerTests
    {
        private static string LogText()
        {
            // Shared read and write: other tests may be logging at the same time.
            string path = Path.Combine(NXLogger.GetLogPath(), "ExchangeOptimiser.log");
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void EntryHasTimeLevelAndMessageAndIsTheLastMessage()
        {
            string msg = "Service starting up " + Guid.NewGuid();

            NXLogger.LogInfo(msg);

            Assert.Equal(msg, NXLogger.GetLastMessage());
            Assert.Matches(@"(?m)^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} INFO  " + msg + "\r?$", LogText());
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
                NXLogger.LogException(ex, true, "Failed to optimize attachment.", "UPN: a@b " + id);
            }

            string last = NXLogger.GetLastMessage();
            Assert.StartsWith("Failed to optimize attachment. UPN: a@b " + id, last);
            Assert.Contains("System.InvalidOperationException: boom " + id, last);
            Assert.Contains(nameof(ExceptionEntryHasTypeMessageStackAndCallersMessageAndContext), last);
            Assert.Contains(" FATAL Failed to optimize attachment. UPN: a@b " + id, LogText());
            Assert.Contains(last, LogText());
        }
    }
}
