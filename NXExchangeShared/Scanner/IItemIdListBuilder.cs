using System.Collections.Generic;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// Represents a mechanism to building a list of item ids.
    /// Generally a client would List Item Ids for folder X, and add the list of item ids to what he is building with this object.
    /// When he has finished adding a list of item ids to the builder, he then calls Commit to make those items persistent.
    /// </summary>
    public interface IItemIdListBuilder
    {
        /// <summary>
        /// Add a bunch of item ids
        /// </summary>
        /// <param name="collection">The item id list to Add to the builder.</param>
        void Add(IEnumerable<string> collection);

        /// <summary>
        /// Commits the changes in the builder to persistent storage.
        /// </summary>
        void Commit();

        /// <summary>
        /// Resets the builder such that no items are associated with it.
        /// This is called at the beginning of the build operation.
        /// </summary>
        void Reset();
    }
}
