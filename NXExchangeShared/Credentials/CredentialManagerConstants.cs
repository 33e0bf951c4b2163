/*
 * Holds the two fixed labels under which the Exchange credentials and the domain controller
 * credentials are persisted.
 */
namespace NXExchangeShared.Credentials
{
    public class CredentialManagerConstants
    {
        public static readonly string EXCHANGE_CREDENTIAL_PERSIST_LABEL = "NXOptimiserForExchange";
        public static readonly string DOMAIN_CONTROLLER_CREDENTIAL_PERSIST_LABEL = "NXOptimiserForExchangeDomainController";
    }
}
