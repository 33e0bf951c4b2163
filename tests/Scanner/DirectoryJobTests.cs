using System;
using System.Linq;
using BackEnd.Tests.Support;
using NXExchangeScannerFramework;
using NXExchangeShared.Credentials;
using NXExchangeShared.Scanner;
using NXExchangeShared.SvcConfigProvider;
using Xunit;

namespace BackEnd.Tests.Scanner
{
    /// <summary>
    /// J6 in the application domain it is made in (whose program .config may hold Mailbox1..5): the directory entry
    /// CredentialsModel recovers, scanned by ScanActiveDirectory into the account list.
    /// </summary>
    public class DirectoryScan : MarshalByRefObject
    {
        public string Run(string directoryHost)
        {
            // Set before any database object below is made, so that all of them use the in-memory
            // connection.
            NXExchangeShared.SQLiteDB.Connection.UseMemory = true;
            new SvcConfigurationProviderDBManager().WriteConfigurationToDB("file:///store", directoryHost);
            ActiveDirectoryNameListDB accounts = new ActiveDirectoryNameListDB();
            accounts.InitialiseAccountList(new[] { "left@example.local" });
            CredentialsModel credentials = new CredentialsModel(true);
            // The same CredentialsModel instance is passed for both credential parameters.
            ScanActiveDirectory scan = new ScanActiveDirectory(new Handler(), accounts, credentials, credentials);

            scan.DoWork();

            // Result shape: space-separated principal names, then CredentialsFailed, then
            // ErrorMessage, so callers split on the vertical bar.
            return string.Join(" ", accounts.AllAccounts().Select(a => a.UserPrincipalName)) + "|" + scan.CredentialsFailed + "|" + scan.ErrorMessage;
        }
    }

    public class DirectoryJobTests
    {
        /// <summary>
        /// The first line is the directory base; every other line is tab-separated name, password
        /// and attributes. Only alice, bob and carol reach the expected list: the other entries
        /// lack a mail or an @ in it, carry a system or GUID address, or are not a person of class
        /// user.
        /// </summary>
        private static readonly string[] Users =
        {
            "DC=example,DC=local",
            "admin\tAdm1n\tuserPrincipalName=admin@example.local",
            "alice\tpw\tobjectClass=user\tobjectCategory=person\tmail=alice@example.local",
            "bob\tpw\tobjectClass=user\tobjectCategory=person\tmail=bob@example.local\tmail=robert@example.local",
            "carol\tpw\tobjectClass=user\tobjectCategory=person\tmail=carol@example.local",
            "discovery\tpw\tobjectClass=user\tobjectCategory=person\tmail=SystemMailbox{1f05a927-a261-4eb4-8360-8a9ec0a9bd2a}@example.local",
            "guid\tpw\tobjectClass=user\tobjectCategory=person\tmail=1f05a927a2614eb483608a9ec0a9bd2a@example.local",
            "local\tpw\tobjectClass=user\tobjectCategory=person\tmail=local.example.local",
            "nomail\tpw\tobjectClass=user\tobjectCategory=person",
            "room\tpw\tobjectClass=user\tobjectCategory=room\tmail=room@example.local",
            "pc\tpw\tobjectClass=computer\tobjectCategory=person\tmail=pc@example.local",
        };

        /// <summary>
        /// With no settings all three people are listed, bob only under his first address. With
        /// Mailbox settings the list becomes just the named addresses, in the directory's own case,
        /// and the empty Mailbox2 adds nothing.
        /// </summary>
        [Theory]
        [InlineData("", "alice@example.local bob@example.local carol@example.local|False|")]
        [InlineData("<add key='Mailbox1' value='Carol@Example.local'/><add key='Mailbox2' value=''/><add key='Mailbox5' value='alice@example.local'/>",
            "alice@example.local carol@example.local|False|")]
        public void DirectoryScanStoresThePeoplesMailAddressesAsTheAccountList(string appSettings, string expected)
        {
            using (LdapDirectoryStandIn ldap = new LdapDirectoryStandIn(Users))
            {
                // The admin password here matches the one in the directory entry, so the bind
                // succeeds.
                CredentialStoreStandIn.Store("svc@example.local", "Pa55", "admin@example.local", "Adm1n");

                Assert.Equal(expected, AppSettingsDomain.Run<DirectoryScan, string>(appSettings, scan => scan.Run(ldap.Host)));
            }
        }

        /// <summary>
        /// The list is kept and the error reported. CredentialsFailed is not asserted: the code sets it from a
        /// DirectoryServicesCOMException's HRESULT (logon failure), while Mono's DirectorySearcher throws
        /// Novell.Directory.Ldap.LdapException (result 49), which the code's catch-all takes.
        /// </summary>
        [Fact]
        public void WrongDirectoryCredentialsLeaveTheListAndReportTheError()
        {
            using (LdapDirectoryStandIn ldap = new LdapDirectoryStandIn(Users))
            {
                CredentialStoreStandIn.Store("svc@example.local", "Pa55", "admin@example.local", "wrong");

                // Runs in the current domain, so no Mailbox appSettings apply.
                string[] result = new DirectoryScan().Run(ldap.Host).Split('|');

                // The seeded account is still the whole list after the failed scan.
                Assert.Equal("left@example.local", result[0]);
                Assert.Equal("Invalid Credentials", result[2]);
            }
        }

        /// <summary>
        /// Names with no @, nothing before it, or a full GUID, whether braced with hyphens or as a
        /// bare run of 32 hex digits, are skipped; a short hyphenated hex fragment is kept.
        /// </summary>
        [Theory]
        [InlineData("ann@example.local", false)]
        [InlineData("ann.example.local", true)]
        [InlineData("@example.local", true)]
        [InlineData("{1F05A927-A261-4EB4-8360-8A9EC0A9BD2A}@example.local", true)]
        [InlineData("DiscoverySearchMailbox1f05a927a2614eb483608a9ec0a9bd2a@example.local", true)]
        [InlineData("1f05a927-a261@example.local", false)]
        public void SkipMailboxLeavesOutGuidLikeAndAtLessNames(string name, bool skipped)
        {
            Assert.Equal(skipped, ScanActiveDirectory.SkipMailbox(name));
        }
    }
}
