using System.Collections.Generic;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// A wrapper around IEnumerator that also allows the caller to
    /// add ids and commit them.
    /// </summary>
    public interface IItemIdList : IItemIdListBuilder, IItemIdListIterator
    {
        /// <summary>
        /// Check whether the id list contains any Ids, in general or for a specific mailbox.
        /// </summary>
        /// <returns></returns>
        bool IsEmpty();
    }
}
