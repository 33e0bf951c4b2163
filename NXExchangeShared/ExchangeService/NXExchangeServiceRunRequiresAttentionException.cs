/*
 * Carries no message or inner exception; callers can tell it apart only by its type.
 */
using System;

namespace NXExchangeShared.ExchangeService
{
    public class NXExchangeServiceRunRequiresAttentionException : Exception
    {
        public NXExchangeServiceRunRequiresAttentionException() : base()
        {
        }
    }
}
