using NXExchangeShared.Credentials;


namespace NXExchangeShared
{
  /// <summary>
  /// An enum listing types of credential used to access the Microsoft Credentials Store that persists username/password between sessions
  /// </summary>
  public enum CredentialType
  {
    /// <summary>
    /// Starts at 1; the following members take consecutive values.
    /// </summary>
    Generic = 1,
    DomainPassword,
    DomainCertificate,
    DomainVisiblePassword,
    GenericCertificate,
    DomainExtended,
    // Maximum value
    Maximum,
    // Maximum value that ensures alignment on 2-byte boundary
    MaximumEx = Maximum + 1000,
  };
  
}
