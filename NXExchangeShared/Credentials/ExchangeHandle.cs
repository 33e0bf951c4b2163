namespace NXExchangeShared.Credentials
{
    /// <summary>
    /// Handle to the Exchange service a set of credentials opens (IExchangeServiceCredentials).
    /// </summary>
    public class ExchangeHandle
    {
    }
}
