using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using NXExchangeShared.SQLiteDB;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// Pending item ids live in the CurrentMailboxItem table so a stopped scan can resume from the
    /// same items.
    /// </summary>
    public class ItemIdListDB : IItemIdList
    {
        private const string DeleteAllFromCurrentMailboxItemSQL = @"DELETE FROM CurrentMailboxItem";

        private const string InsertIntoCurrentMailboxItemSQL =
            @"INSERT INTO CurrentMailboxItem (ItemId) VALUES (@ItemId)";

        /// <summary>
        /// There is no ORDER BY, so "first" is whatever row SQLite returns first.
        /// </summary>
        private const string SelectFirstCurrentMailboxItemSQL = @"SELECT ItemId FROM CurrentMailboxItem LIMIT 1";

        private const string SelectFirstNCurrentMailboxItemsSQL =
            @"SELECT ItemId FROM CurrentMailboxItem LIMIT @Count";

        private const string DeleteFromCurrentMailboxItemSQL = @"DELETE FROM CurrentMailboxItem WHERE ItemId=@ItemId";

        /// <summary>
        /// Ordered list of string of item Ids
        /// </summary>
        private List<string> _itemIdStrings;

        /// <summary>
        /// Database connection
        /// </summary>
        private SQLiteConnection _conn;

        /// <summary>
        /// True if changes need to be committed to the database (in which case
        /// we cannot iterate over the list).
        /// </summary>
        private bool _needsCommit;

        /// <summary>
        /// Default constructor for item Id list
        /// </summary>
        public ItemIdListDB()
        {
            // One connection is held for the object's lifetime and is never closed here.
            _conn = Connection.GetConnection();
        }

        /// <summary>
        /// Adds a collection of ids to the list. Commit must be called after
        /// this point and before reading from the list.
        /// </summary>
        /// <param name="collection"></param>
        public void Add(IEnumerable<string> collection)
        {
            // Reset must be called first; it is what creates the list.
            _itemIdStrings.AddRange(collection);
            _needsCommit = true;
        }

        /// <summary>
        /// Commit changes to items following a call to add
        /// </summary>
        public void Commit()
        {
            // Ids are inserted in a single transaction; if the insert throws, the buffer keeps its
            // ids and the list still needs a commit.
            InsertIntoCurrentMailboxItem(_itemIdStrings);
            _needsCommit = false;
            // Prevent the items being added twice
            _itemIdStrings.Clear();
        }

        /// <summary>
        /// Returns the current item (the one that would have been returned by enumerator
        /// before being advanced). Must not be called after end(), or if Add has been
        /// called without first calling Commit.        
        /// </summary>
        /// <returns></returns>
        public string GetCurrentItemId()
        {
            if (_needsCommit)
            {
                throw new InvalidOperationException
                    ("GetCurrentItemId cannot be called after Add without first calling Commit");
            }
            // Returns null when the table is empty.
            return SelectFirstCurrentMailboxItem();
        }

        /// <summary>
        ///Retrieves the given number of item ids from the head of the current
        ///mailbox. Returns a list containing fewer than "count" item ids
        ///if there are fewer than count item ids in the mailbox.
        ///<param name="count">The maximum number of item ids to retrieve
        ///from the head of the current mailbox.
        ///</returns>
        public List<string> GetNextItemIds(int count)
        {
            if (_needsCommit)
            {
                throw new InvalidOperationException
                    ("GetNextItemIds cannot be called after Add without first calling Commit");
            }
            return SelectFirstNCurrentMailboxItems(count);
        }

        /// <summary>
        /// Removes the current item from the list.
        /// </summary>
        public void MoveNext()
        {
            if (_needsCommit)
            {
                throw new InvalidOperationException("MoveNext cannot be called after Add without first calling Commit");
            }

            using (_conn.CreateCommand())
            {
                // Deletes by value, so duplicate ids are all removed at once.
                string currentItemId = SelectFirstCurrentMailboxItem();

                if (null == currentItemId)
                {
                    throw new System.IndexOutOfRangeException("MoveNext called after end of list");
                }
                else
                {
                    DeleteFromCurrentMailboxItem(currentItemId);
                }
            }
        }

        /// <summary>
        /// Empty the list
        /// </summary>
        public void Reset()
        {
            // Clears both the buffer and the table, so an uncommitted Add is discarded as well.
            _itemIdStrings = new List<string>();
            _needsCommit = false;
            DeleteAllFromCurrentMailboxItem();
        }

        /// <summary>
        /// Check whether the id list contains any Ids, in general or for a specific mailbox.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            using (SQLiteCommand selectCountCurrentMailboxItemCommand = _conn.CreateCommand())
            {
                selectCountCurrentMailboxItemCommand.CommandText = @"SELECT COUNT(1) FROM CurrentMailboxItem";
                int count = Convert.ToInt32(selectCountCurrentMailboxItemCommand.ExecuteScalar());
                return 0 == count;
            }
        }

        private void DeleteAllFromCurrentMailboxItem()
        {
            using (SQLiteCommand deleteAllFromCurrentMailboxItemCommand = _conn.CreateCommand())
            {
                deleteAllFromCurrentMailboxItemCommand.CommandText = DeleteAllFromCurrentMailboxItemSQL;
                deleteAllFromCurrentMailboxItemCommand.ExecuteNonQuery();
            }
        }

        private void InsertIntoCurrentMailboxItem(IEnumerable<string> itemIdStrings)
        {
            using (SQLiteTransaction trans = _conn.BeginTransaction())
            {
                using (SQLiteCommand insertIntoCurrentMailboxItemCommand = _conn.CreateCommand())
                {
                    insertIntoCurrentMailboxItemCommand.Transaction = trans;
                    insertIntoCurrentMailboxItemCommand.CommandText = InsertIntoCurrentMailboxItemSQL;
                    foreach (var itemId in itemIdStrings)
                    {
                        // Adding the same parameter name again on each pass replaces its value in
                        // System.Data.SQLite.
                        insertIntoCurrentMailboxItemCommand.Parameters.AddWithValue("@ItemId", itemId);
                        insertIntoCurrentMailboxItemCommand.ExecuteNonQuery();
                    }
                    trans.Commit();
                }
            }
        }

        private string SelectFirstCurrentMailboxItem()
        {
            using (SQLiteCommand selectFirstCurrentMailboxItemCommand = _conn.CreateCommand())
            {
                selectFirstCurrentMailboxItemCommand.CommandText = SelectFirstCurrentMailboxItemSQL;
                return selectFirstCurrentMailboxItemCommand.ExecuteScalar() as string;
            }
        }

        private List<string> SelectFirstNCurrentMailboxItems(int count)
        {
            using (SQLiteCommand selectFirstNCurrentMailboxItemsCommand = _conn.CreateCommand())
            {
                var itemIds = new List<string>(count);
                selectFirstNCurrentMailboxItemsCommand.CommandText = SelectFirstNCurrentMailboxItemsSQL;
                selectFirstNCurrentMailboxItemsCommand.Parameters.AddWithValue("@Count", count);
                using (DbDataReader reader = selectFirstNCurrentMailboxItemsCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        itemIds.Add(reader["ItemId"] as string);
                    }
                }
                return itemIds;
            }
        }

        private void DeleteFromCurrentMailboxItem(string itemId)
        {
            using (SQLiteCommand deleteFromCurrentMailboxItemCommand = _conn.CreateCommand())
            {
                deleteFromCurrentMailboxItemCommand.CommandText = DeleteFromCurrentMailboxItemSQL;
                deleteFromCurrentMailboxItemCommand.Parameters.AddWithValue("@ItemId", itemId);
                deleteFromCurrentMailboxItemCommand.ExecuteNonQuery();
            }
        }
    }
}
