using System.Collections.Generic;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// Represents an item id list iterator
    /// </summary>
    public interface IItemIdListIterator
    {
        /// <summary>
        /// Returns the id of the current item in the iteration.
        /// This is an id that is either in the database or has no string and therefore in-memory.
        /// If it is in the database then it is devoid of context, i.e. must be bound to corresponding exchange item
        /// to have use.
        /// </summary>
        /// <returns>id of item</returns>
        string GetCurrentItemId();

        /// <summary>
        /// Returns the next batch of item ids.
        /// Iterator will be positioned at the next available item in the sequence.
        /// </summary>
        /// <param name="count">The number of items in the next batch to carve off the sequence.</param>
        /// <returns>
        /// A List of item ids.
        /// </returns>
        List<string> GetNextItemIds(int count);

        /// <summary>
        /// Move the iterator along one.
        /// </summary>
        void MoveNext();

        /// <summary>
        /// Is iterator empty? 
        /// i.e. is there no more items to serve in the iteration.
        /// </summary>
        bool IsEmpty();
    }
}
