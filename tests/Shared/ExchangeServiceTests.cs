/*
 * Runs NXExchangeService's checks against a local mailbox store: authenticating credentials,
 * binding a well-known folder when the URL points at nothing, and verifying impersonation across a
 * stored account list. Service builds each client from the store's URL, a fixed user and domain,
 * and the given password. The constructor switches the state database to memory, which the account
 * list test writes to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BackEnd.Tests.Support;
using Microsoft.Exchange.WebServices.Data;
using NXActiveDirectory;
using NXExchangeShared.ExchangeService;
using NXExchangeShared.Scanner;
using NXExchangeShared.SQLiteDB;
using Xunit;

namespace BackEnd.Tests.Shared
{
    /// <summary>
    /// J7: the dashboard's Exchange checks against the Exchange stand-in.
    /// </summary>
    public class ExchangeServiceTests
    {
        public ExchangeServiceTests()
        {
            Connection.UseMemory = true;
        }

        private static NXExchangeService Service(MailboxStore store, string password)
        {
            var service = new NXExchangeService();
            service.SetProperties(store.Url, new WebCredentials("svc", password, "example.local"));
            return service;
        }

        [Fact]
        public void CredentialsAreAuthenticatedByTheServer()
        {
            using (var store = new MailboxStore("ann@example.local"))
            {
                Assert.True(Service(store, MailboxStore.Password).AuthenticateCredentials());
                // A wrong password must throw rather than return false, and the request error's
                // message carries the 401 status.
                var refused = Assert.Throws<ServiceRequestException>(() => Service(store, "wrong").AuthenticateCredentials());
                Assert.Contains("401", refused.Message);
            }
        }

        [Fact]
        public void AFolderBindTheServerCannotAnswerFailsWithItsRequestError()
        {
            var service = new NXExchangeService();
            // A file URL to a random path that is never created, so nothing can answer the bind.
            service.SetProperties("file://" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), new WebCredentials("svc", MailboxStore.Password, "example.local"));

            Assert.Throws<ServiceRequestException>(() => service.GetIdOfWellKnownFolderName(WellKnownFolderName.MsgFolderRoot));
        }

        [Fact]
        public void ImpersonationIsVerifiedOverTheAccountList()
        {
            using (var store = new MailboxStore("ann@example.local", "bob@example.local"))
            {
                var accounts = new ActiveDirectoryNameListDB();
                // The store holds only ann and bob, so the middle account has no mailbox.
                accounts.InitialiseAccountList(new[] { "ann@example.local", "gone@example.local", "bob@example.local" });
                string error;
                int noImpersonation;
                List<IUserAccount> unsupported;

                Service(store, MailboxStore.Password).VerifyImpersonation(accounts, out error, out noImpersonation, out unsupported);

                // An empty error and a zero no-impersonation count mean the check passed as a
                // whole; the account without a mailbox shows up only in the unsupported list.
                Assert.Equal("", error);
                Assert.Equal(0, noImpersonation);
                Assert.Equal(new[] { "gone@example.local" }, unsupported.Select(a => a.UserPrincipalName));
            }
        }
    }
}
