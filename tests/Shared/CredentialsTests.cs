using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using BackEnd.Tests.Support;
using NXExchangeShared.Credentials;
using NXExchangeShared.ExchangeService;
using NXExchangeShared.SQLiteDB;
using NXExchangeShared.SvcConfigProvider;
using Xunit;

namespace BackEnd.Tests.Shared
{
    /// <summary>
    /// J9 (service configuration and credential recovery) and J10 (service logon checks).
    /// </summary>
    public class CredentialsTests
    {
        private const string Directory = "DC=example,DC=local";
        /// <summary>
        /// The password and principal name here are the ones the recovery test stores as the
        /// directory login.
        /// </summary>
        private const string Admin = "admin\tAdm1n\tuserPrincipalName=admin@example.local";

        public CredentialsTests()
        {
            Connection.UseMemory = true;
        }

        [Theory]
        [InlineData("file:///store", "127.0.0.1:389", true)]
        [InlineData("file:///store", "", false)]
        [InlineData("", "127.0.0.1:389", false)]
        public void ConfigurationIsWrittenAndReadBack(string url, string host, bool configured)
        {
            // A different configuration is written first, so the read-back proves that the second
            // write replaces it.
            new SvcConfigurationProviderDBManager().WriteConfigurationToDB("https://old/EWS/Exchange.asmx", "10.0.0.1");
            new SvcConfigurationProviderDBManager().WriteConfigurationToDB(url, host);

            ISvcConfigurationProvider provider = new SvcConfigurationProviderDBManager().SvcConfigProvider;

            Assert.Equal(url, provider.ExchangeURL);
            Assert.Equal(host, provider.ActiveDirectoryIPAddress);
            // In these rows, an empty URL or an empty host is enough to make HasConfigurationData
            // false.
            Assert.Equal(configured, provider.HasConfigurationData());
        }

        [Fact]
        public void RecoveredCredentialsOpenTheExchangeStore()
        {
            using (var store = new MailboxStore("ann@example.local"))
            using (var ldap = new LdapDirectoryStandIn(Directory, Admin))
            {
                new SvcConfigurationProviderDBManager().WriteConfigurationToDB(store.Url, ldap.Host);
                // The Exchange user and password come first, then the directory user and password.
                CredentialStoreStandIn.Store(MailboxStore.User, MailboxStore.Password, "admin@example.local", "Adm1n");

                var model = new CredentialsModel(true);

                Assert.True(model.PersistentStateRecovered);
                Assert.Equal(store.Url, model.EwsUrl);
                Assert.Equal(ldap.Host, model.Host);
                Assert.Equal("svc", model.EwsUsername);
                Assert.Equal("admin@example.local", model.AuthenticatedUsername);
                // The recovered credentials must pass a real authentication against the store, not
                // merely be present.
                var service = new NXExchangeService();
                service.SetProperties(model.EwsUrl, model.ExchangeCredentials);
                Assert.True(service.AuthenticateCredentials());
            }
        }

        /// <summary>
        /// Only the naming context is read (anonymously) while recovering: a wrong directory password is not
        /// noticed, a directory that can't be reached clears both credentials.
        /// </summary>
        [Theory]
        [InlineData(true, "admin@example.local", "wrong", true, true, true)]
        [InlineData(true, null, null, true, true, true)]
        [InlineData(false, "admin@example.local", "Adm1n", true, false, false)]
        [InlineData(true, "admin@example.local", "Adm1n", false, false, false)]
        public void RecoveryNeedsTheExchangeCredentialAndTheDirectory(bool exchangeStored, string directoryUser, string directoryPassword,
            bool directoryUp, bool recovered, bool exchangeKept)
        {
            using (var ldap = new LdapDirectoryStandIn(Directory, Admin))
            {
                string host = ldap.Host;
                if (!directoryUp)
                {
                    ldap.Dispose();
                }
                new SvcConfigurationProviderDBManager().WriteConfigurationToDB("file:///store", host);
                // A null Exchange user means no Exchange credential is stored; the password is
                // passed either way.
                CredentialStoreStandIn.Store(exchangeStored ? MailboxStore.User : null, MailboxStore.Password, directoryUser, directoryPassword);

                var model = new CredentialsModel(true);

                // A wrong or missing directory login still recovers. Without a stored Exchange
                // user nothing is recovered. With the directory down, the Exchange credential is
                // dropped as well. In every row the host is read back.
                Assert.Equal(recovered, model.PersistentStateRecovered);
                Assert.Equal(exchangeKept, model.ExchangeCredentials != null);
                Assert.Equal(host, model.Host);
            }
        }

        [Theory]
        [InlineData(@"CONTOSO\svc", "Pa55", true)]
        [InlineData(@"CONTOSO\svc", "wrong", false)]
        [InlineData("svc@contoso.local", "Pa55", true)]
        public void ServiceLogonIsValidatedByWindows(string user, string password, bool valid)
        {
            // The users file lists user and password pairs, tab-separated, one per line, and is
            // given to the logon check through NX_LOGON_USERS.
            string users = Path.GetTempFileName();
            File.WriteAllText(users, "CONTOSO\\svc\tPa55\nsvc@contoso.local\tPa55\n");
            Environment.SetEnvironmentVariable("NX_LOGON_USERS", users);
            try
            {
                Assert.Equal(valid, new CredentialsModel(false).ValidateServiceLogOn(user, password));
            }
            finally
            {
                File.Delete(users);
            }
        }

        /// <summary>
        /// The service's account is the ObjectName of its key under HKLM\SYSTEM\CurrentControlSet\Services.
        /// </summary>
        [Theory]
        [InlineData(null, false)]
        [InlineData(@"CONTOSO\svc", true)]
        public void ServiceLogonNeedsChangingForAnotherAccount(string account, bool needsChanging)
        {
            var model = new CredentialsModel(false);
            // With a null account the registry value is set to the current user's own name, so no
            // change is needed; a different account name means the logon needs changing.
            using (new LocalMachineValue(@"SYSTEM\CurrentControlSet\Services\NXExchangeOptimizerSvc", "ObjectName", account ?? model.CurrentUIUserName()))
            {
                Assert.Equal(WindowsIdentity.GetCurrent().Name, model.CurrentUIUserName());
                Assert.Equal(needsChanging, model.ServiceLogonNeedsChanging());
            }
        }

        [Theory]
        [InlineData(@".\svc", @"PC1\svc")]
        [InlineData(@".\a\b", @"PC1\a\b")]
        [InlineData(@"CONTOSO\svc", @"CONTOSO\svc")]
        [InlineData(@"svc@contoso.local", @"svc@contoso.local")]
        public void ALocalAccountNamesTheMachine(string user, string expanded)
        {
            // Only a leading ".\" is replaced by the machine name, and the rest of the name is
            // kept with its backslashes, as in ".\a\b" becoming "PC1\a\b". Domain and UPN names
            // pass through unchanged.
            Assert.Equal(expanded, CredentialsModel.ExpandMachineName(user, "PC1"));
        }

        [Theory]
        [InlineData(false, 0, "x", DomainControllerErrorEnum.NoError)]
        [InlineData(false, 0, null, DomainControllerErrorEnum.NoMailboxes)]
        [InlineData(false, 0, "", DomainControllerErrorEnum.NoMailboxes)]
        [InlineData(true, unchecked((int)0x8007203A), "x", DomainControllerErrorEnum.ServerDown)]
        [InlineData(true, unchecked((int)0x8007052E), null, DomainControllerErrorEnum.LogonFailure)]
        [InlineData(true, unchecked((int)0x80004005), "x", DomainControllerErrorEnum.Unknown)]
        [InlineData(true, 0, "x", DomainControllerErrorEnum.Unknown)]
        public void DomainControllerErrorsAreClassified(bool thrown, int hresult, string mailbox, DomainControllerErrorEnum expected)
        {
            // When thrown is false there is no exception. When it is true, an HRESULT of 0 builds
            // a plain InvalidOperationException and any other value builds a COMException carrying
            // that HRESULT.
            Exception ex = !thrown ? null : 0 == hresult ? new InvalidOperationException() : (Exception)new COMException("directory", hresult);
            // A null mailbox gives a null array, "" gives an empty array, and anything else gives
            // a one-element array. When nothing was thrown, null and empty both count as
            // NoMailboxes, but the LogonFailure row shows that a thrown error is classified even
            // when the array is null.
            string[] mailboxes = null == mailbox ? null : "" == mailbox ? new string[0] : new[] { mailbox };

            Assert.Equal(expected, new CredentialsModel(false).DomainControllerError(ex, mailboxes));
        }

        [Theory]
        [InlineData(ExchangeCertificateException.Status.NameMismatch, ExchangeAuthenticationErrorEnum.NameMismatchError)]
        [InlineData(ExchangeCertificateException.Status.Untrusted, ExchangeAuthenticationErrorEnum.UntrustedCertificateError)]
        [InlineData(null, ExchangeAuthenticationErrorEnum.GeneralError)]
        public void ExchangeAuthenticationErrorsAreClassified(ExchangeCertificateException.Status? status, ExchangeAuthenticationErrorEnum expected)
        {
            // Without a status a plain Exception is built, which is expected to classify as
            // GeneralError.
            Exception ex = status.HasValue ? new ExchangeCertificateException("certificate", status.Value, "mail.example.local") : new Exception("401");

            Assert.Equal(expected, new CredentialsModel(false).ExchangeAuthenticationError(ex));
        }
    }
}
