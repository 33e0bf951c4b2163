using System;
using System.IO;
using NXExchangeShared.Credentials;

namespace BackEnd.Tests.Support
{
    /// <summary>
    /// The advapi32 stand-in's Credential Manager (NX_CREDENTIALS_DIR): one file per label, user then password.
    /// </summary>
    public static class CredentialStoreStandIn
    {
        private static string _dir;

        /// <summary>
        /// Points the stand-in at a new folder holding the Exchange and domain controller credentials (a null
        /// user leaves that one out), and removes the folder of the previous call.
        /// </summary>
        public static void Store(string exchangeUser, string exchangePassword, string directoryUser, string directoryPassword)
        {
            if (_dir != null)
            {
                Directory.Delete(_dir, true);
            }
            _dir = Path.Combine(Path.GetTempPath(), "BackEnd.Tests.credentials-" + Guid.NewGuid());
            Directory.CreateDirectory(_dir);
            Write(CredentialManagerConstants.EXCHANGE_CREDENTIAL_PERSIST_LABEL, exchangeUser, exchangePassword);
            Write(CredentialManagerConstants.DOMAIN_CONTROLLER_CREDENTIAL_PERSIST_LABEL, directoryUser, directoryPassword);
            Environment.SetEnvironmentVariable("NX_CREDENTIALS_DIR", _dir);
        }

        private static void Write(string label, string user, string password)
        {
            if (user != null)
            {
                File.WriteAllText(Path.Combine(_dir, label), user + "\n" + password + "\n");
            }
        }
    }
}
