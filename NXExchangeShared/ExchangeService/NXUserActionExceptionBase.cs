using System;

namespace NXExchangeShared.ExchangeService
{
    /// <summary>
    /// Base of the exceptions that carry a user's stop or pause request out of a scan.
    /// </summary>
    public class NXUserActionExceptionBase : Exception
    {
    }
}
