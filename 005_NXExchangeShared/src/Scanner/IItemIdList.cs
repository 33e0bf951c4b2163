using System.Collections.Generic;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// Interface provided to iterate IDs of ItemIDList
    /// </summary>
    public interface IItemIdListIterator
    {
        /// <summary>
        /// Returns the current item (the one that would have been returned by enumerator
        /// before being advanced). Must not be called after end(), or if Add has been
        /// called without first calling Commit.        
        /// </summary>
        /// <returns></returns>
        string GetCurrentItemId();

        ///<summary>
        ///Retrieves the given number of item ids from the head of the current
        ///mailbox. Returns a list containing fewer than "count" item ids
        ///if there are fewer than count item ids in the mailbox.
        ///<param name="count">The maximum number of item ids to retrieve
        ///from the head of the current mailbox.
        ///</returns>
        List<string> GetNextItemIds(int count);

        /// <summary>
        /// Removes the current item from the list.
        /// </summary>
        void MoveNext();
    }

    /// <summary>
    /// Interface providing list of itemids with ability to add  and commit
    /// </summary>
    public interface IItemIdListBuilder
    {
        /// <summary>
        /// Adds a collection of ids to the list. Commit must be called after
        /// this point and before reading from the list.
        /// </summary>
        /// <param name="collection"></param>
        void Add(IEnumerable<string> collection);

        /// <summary>
        /// Commit changes to items following a call to add
        /// </summary>
        void Commit();

        /// <summary>
        /// Empty the list
        /// </summary>
        void Reset();
    }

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
