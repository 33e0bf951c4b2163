using NXExchangeShared.ExchangeService;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// Used when a scan already running is to be paused
    /// </summary>
    public class UserPausedException : NXUserActionExceptionBase
    {
    }
}
