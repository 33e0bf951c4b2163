namespace NXExchangeShared.Credentials
{
    using SharedCS;
    using System;
    using System.DirectoryServices;

    public static class CredentialUtils
    {
        /// <summary>
        /// Create directory entry.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static DirectoryEntry CreateDirectoryEntry(string server, string username, string password)
        {
            // The server is placed straight into the LDAP path, so a null or empty server produces
            // a path with no host.
            string directoryPath = "LDAP://" + server;

            // Anonymous? This is because the searcher runs in the context of the logged in user, hence there's no need to provide credentials:
            string defaultNamingContext;
            using (DirectoryEntry rootEntry = new DirectoryEntry(directoryPath + "/rootDSE", null, null,
                AuthenticationTypes.Anonymous))
            {
                // The root DSE is read anonymously to find the domain's naming context, for example
                // "DC=corp,DC=local". This throws if the server cannot be reached or the attribute is
                // missing.
                defaultNamingContext = rootEntry.Properties["defaultNamingContext"].Value.ToString();
            }
            string connectionString = directoryPath + "/" + defaultNamingContext;
            
            DirectoryEntry credentials = null;
            // A null username throws here. Callers pass string.Empty to mean the current login.
            if (username.Length == 0)
            {
                NXLogger.LogInfo("Connecting to: " + connectionString + " with no specified username.");
                credentials = new DirectoryEntry(connectionString);
            }
            else
            {
                NXLogger.LogInfo("Connecting to: " + connectionString + " as: " + username);
                credentials = new DirectoryEntry(connectionString, username, password);
            }
             
            return credentials;
        }

        /// <summary>
        /// Utility function to split a username into its name and domain
        /// around the '@' char.
        /// </summary>
        /// <remarks>Abstracts AD and exchange classes</remarks>
        public static void SplitUsername(string username, out string name, out string domain)
        {
            // "user@dom" gives name "user" and domain "dom". Input with no '@' becomes the name
            // only. Two or more '@' signs leave both outputs empty.
            string[] credentials = username.Split('@');
            
            name = string.Empty;
            domain = string.Empty;

            if (credentials.Length == 1)
            {
                name = credentials[0];
            }
            else if (credentials.Length == 2)
            {
                name = credentials[0];
                domain = credentials[1];
            }
        }
    }
}
