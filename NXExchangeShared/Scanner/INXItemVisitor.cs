using NXExchangeShared.ExchangeService;
using SharedCS.Counters;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// Abstracts a visitor for an exchange email item.
    /// </summary>
    public interface INXItemVisitor
    {
        /// <summary>
        /// Visit the exchange email item.
        /// </summary>
        /// <param name="item">The item to visit.</param>
        /// <param name="service">Used for binding and operations on attachments</param>
        /// <param name="counters">Current counters</param>
        /// <param name="scanStopPause">A mechanism to stop or pause scanner.</param>
        /// <param name="context">If an exception occurs then context can be provided to provide debugging information as to the circumstances under
        /// which exception occurred.</param>
        void Visit(INXItem item,
                   INXExchangeService service,
                   IScanStateCountersBase counters,
                   IScanStopPause scanStopPause,
                   IContextInfo context);

        /// <summary>
        /// Returns the type of application it is, scanner or optimiser.
        /// </summary>
        AppType ApplicationType { get; }
    }
}
