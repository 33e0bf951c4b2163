using NXExchangeShared.ExchangeService;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// Used when a scan already running is to be stopped
    /// </summary>
    public class UserStoppedException : NXUserActionExceptionBase
    {
    }
}
