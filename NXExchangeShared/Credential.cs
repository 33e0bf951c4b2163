/*
 * Immutable holder for one credential: a type, an application name, a user name and a password,
 * all fixed by the constructor and exposed through read-only properties.
 */
namespace NXExchangeShared
{
    public class Credential
    {
        public CredentialType CredentialType { get { return _credentialType; } }
        public string ApplicationName { get { return _applicationName; } }
        public string UserName { get { return _userName; } }
        public string Password { get { return _password; } }

        private readonly string _applicationName;
        private readonly string _userName;
        private readonly string _password;
        private readonly CredentialType _credentialType;

        /// <summary>
        /// Stores the arguments as given, without checks, so any of the strings may be null or
        /// empty.
        /// </summary>
        public Credential(CredentialType credentialType, string applicationName, string userName, string password)
        {
            _applicationName = applicationName;
            _userName = userName;
            _password = password;
            _credentialType = credentialType;
        }

        /// <summary>
        /// Formats all four properties as label-value pairs, in the order type, application, user,
        /// password.
        /// </summary>
        public override string ToString()
        {
            return string.Format("CredentialType: {0}, ApplicationName: {1}, UserName: {2}, Password: {3}", this.CredentialType, ApplicationName, UserName, Password);
        }
    }
}
