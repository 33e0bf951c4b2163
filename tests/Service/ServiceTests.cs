using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using BackEnd.Tests.Support;
using BellaLixService;
using NXExchangeShared.SQLiteDB;
using NXExchangeShared.SvcConfigProvider;
using SharedCS;
using Xunit;

namespace BackEnd.Tests.Service
{
    /// <summary>
    /// The service as mono-service runs it: OnStart starts the worker, which stops the service through Stop (OnStop).
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// Creating a directory with this name under the log folder's Application directory is how
        /// the tests register the event source.
        /// </summary>
        private const string SourceName = "NXPowerLite for Microsoft Exchange";
        /// <summary>
        /// A fresh GUID folder for each test instance, so event logs from different tests don't
        /// mix.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "BackEnd.Tests.service-" + Guid.NewGuid())).FullName;

        private class TestService : Service1
        {
            /// <summary>
            /// Set only after the base OnStop has run, so a waiter knows the shutdown code has
            /// finished.
            /// </summary>
            public readonly ManualResetEvent Stopped = new ManualResetEvent(false);

            public void Start()
            {
                // OnStart is protected; this wrapper lets the test call it without a service
                // controller.
                OnStart(new string[0]);
            }

            protected override void OnStop()
            {
                base.OnStop();
                Stopped.Set();
            }
        }

        public ServiceTests()
        {
            Connection.UseMemory = true;
            Sql("DELETE FROM Config.ConfigProvider; DELETE FROM State.UserAccount; DELETE FROM Config.Settings; DELETE FROM Config.FileTypeSettings; DELETE FROM Config.SelectedExtensions");
            // Points the event log at a local store inside the test folder; the registration step
            // and the refusal checks both depend on this location.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(_folder, "eventlog"));
            // Clears every stored credential, so a test has none unless it stores them itself.
            CredentialStoreStandIn.Store(null, null, null, null);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            Directory.Delete(_folder, true);
        }

        private static void Sql(string sql)
        {
            using (var cmd = Connection.GetConnection().CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Starts the service, waits until it has stopped itself, and returns what it logged meanwhile.</summary>
        private string Run()
        {
            // The log length is taken first so that only lines written during this run are
            // returned.
            long logged = MailboxStore.LogLength();
            var service = new TestService();
            service.Start();
            // Waits at most 60 seconds, and fails the test if the worker never stops the service.
            Assert.True(service.Stopped.WaitOne(TimeSpan.FromSeconds(60)), "the service did not stop itself");
            return MailboxStore.ReadLog(logged);
        }

        /// <summary>
        /// stepsDone counts how many prerequisites are put in place, in this order: event source,
        /// configuration, credentials. The expected message names the first missing one. At 3 there
        /// are still no account rows, because the constructor deleted them, so the service refuses
        /// for lack of mailboxes.
        /// </summary>
        [Theory]
        [InlineData(0, "the Windows Event Log source is not registered")]
        [InlineData(1, "There is no configuration data for the service")]
        [InlineData(2, "The service credentials are incorrect")]
        [InlineData(3, "The service has not loaded any mailboxes to process")]
        public void StartIsRefusedUntilEverythingIsSetUp(int stepsDone, string refusal)
        {
            using (var directory = new LdapDirectoryStandIn("DC=example,DC=local", "svc\tpw"))
            {
                if (stepsDone > 0)
                {
                    Directory.CreateDirectory(Path.Combine(_folder, "eventlog", "Application", SourceName));
                }
                if (stepsDone > 1)
                {
                    // The URL is the test folder as a file URI; these runs are expected to stop
                    // before any scanner is created, so it need not hold a store.
                    new SvcConfigurationProviderDBManager().WriteConfigurationToDB(new Uri(_folder).AbsoluteUri, directory.Host);
                }
                if (stepsDone > 2)
                {
                    CredentialStoreStandIn.Store("svc@example.local", "pw", "svc", "pw");
                }

                string logged = Run();

                Assert.Contains(refusal, logged);
                // Every refusal must come before a scanner is made, and the service must still
                // shut itself down.
                Assert.DoesNotContain("Scanner created", logged);
                Assert.Contains("Service shutting down", logged);
            }
        }

        [Fact]
        public void RunOptimisesTheListedMailboxesReportsAndStops()
        {
            var store = new MailboxStore();
            // The attachment's extension matches the 'pdf' row selected below, so the item falls
            // within the optimise rules.
            string item = store.Item("carol@example.local", "Inbox", "welcome", "Subject: Welcome\nIsRead: true\nReceived: -30\nAttachment: welcome.pdf",
                MailboxStore.F("welcome.pdf", "%PDF-1.4 welcome"));
            Directory.CreateDirectory(Path.Combine(_folder, "eventlog", "Application", SourceName));
            Sql("INSERT INTO Config.Settings VALUES (1, 2, 75, 1, 2, 75, 75, 1, 1, 1, 1, 1, 1, 0);" +
                "INSERT INTO Config.FileTypeSettings VALUES (0, 1, 7); INSERT INTO Config.SelectedExtensions VALUES ('pdf');" +
                "INSERT INTO State.UserAccount (Name, Status) VALUES ('carol@example.local', 0)");
            using (var directory = new LdapDirectoryStandIn("DC=example,DC=local", "svc\tpw"))
            {
                new SvcConfigurationProviderDBManager().WriteConfigurationToDB(store.Url, directory.Host);
                CredentialStoreStandIn.Store(MailboxStore.User, MailboxStore.Password, "svc", "pw");
                var reports = new DBHelper(ReportLocator.ReportLocation);
                reports.CreateAndInitDBIfRequired();
                // Read before the run, so that a larger id afterwards shows this run wrote a
                // report.
                long lastReport = reports.GetLatestReportID();

                string logged = Run();

                Assert.Contains("Generating report...", logged);
                Assert.True(reports.GetLatestReportID() > lastReport);
                // After the run the item has to carry a tag.
                Assert.NotNull(MailboxStore.Tag(item));
            }
            store.Dispose();
        }

        [Fact]
        public void TestCredentialsArgumentReturnsWithoutRunning()
        {
            string current = Directory.GetCurrentDirectory();
            // Invokes Main directly with the argument; the assertion checks that the call leaves
            // the process's current directory unchanged.
            typeof(Service1).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "testcredentials" } });
            Assert.Equal(current, Directory.GetCurrentDirectory());
        }

        [Fact]
        public void InstallerRegistersTheManualServiceUnderTheLocalSystemAccount()
        {
            var installers = new BellaLixService.Installer().Installers;
            // Exactly one process installer and one service installer are expected; Single throws
            // otherwise.
            Assert.Equal(ServiceAccount.LocalSystem, installers.OfType<ServiceProcessInstaller>().Single().Account);
            var service = installers.OfType<ServiceInstaller>().Single();
            Assert.Equal(ServiceStartMode.Manual, service.StartType);
            Assert.Equal("NXExchangeOptimizerSvc", service.ServiceName);
        }
    }
}
