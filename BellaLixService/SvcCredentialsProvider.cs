using NXExchangeShared.Credentials;
using NXExchangeShared.SvcConfigProvider;

namespace BellaLixService
{
    /// <summary>
    /// Wraps the persisted credentials model and exposes the same instance through three
    /// interfaces, all null when nothing was recovered.
    /// </summary>
    class SvcCredentialsProvider
    {
        // Credentials model, null if no persisted credentials were recovered.
        private CredentialsModel _model;

        /// <summary>
        /// The configuration argument is not used; credentials come only from the persisted state
        /// of CredentialsModel.
        /// </summary>
        internal SvcCredentialsProvider(ISvcConfigurationProvider configuration)
        {
            _model = new CredentialsModel(true);
            if (_model.PersistentStateRecovered == false)
            {
                // A model without recovered state counts as no credentials, so HasCredentials
                // turns false and the worker stops the service.
                _model = null;
            }
        }

        internal bool HasCredentials
        {
            get
            {
                return null != _model; // Return true if credentials model is instantiated during construction of service else false.
            }
        }

        internal ICredentialsModel Credentials
        {
            get
            {
                return _model;
            }
        }

        internal IReadOnlyCredentials ReportedCredentials
        {
            get { return _model; }
        }

        internal IDirectoryRootOwner DirectoryRootOwner
        {
            get { return _model; }
        }
    }
}
