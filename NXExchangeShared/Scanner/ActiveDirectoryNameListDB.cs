/*
 * Keeps the mailbox account names for a scan as rows of the SQLite UserAccount table, and every
 * query goes through the one connection taken in the constructor. InitialiseAccountList replaces
 * the whole table with the given names, each starting at MailboxStatus.NoState with empty error
 * text. The Status column then tracks progress: GetFirstUnprocessedAccount returns a row still in
 * NoState or Processing, and MoveNext writes a result onto the first row holding a given status.
 * NumAccounts and NumAccountsProcessed count rows afresh on each read. ResetStatusForAccounts puts
 * every row back to NoState so the list can be worked through again.
 */
namespace NXExchangeShared.Scanner
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NXActiveDirectory;
    using NXExchangeShared.SQLiteDB;
    using MailboxStatus = NXActiveDirectory.MailboxStatus;
    using SharedCS;
    using System.Data.SQLite;
    using NXExchangeShared.Properties;

    public class ActiveDirectoryNameListDB : IAccountListInitialiser, IUserAccountList, IAccountTotalProvider
    {
        #region Member
        private const string DeleteAllFromUserAccountSQL = "DELETE FROM UserAccount";
        private const string InsertIntoUserAccountSQL = "INSERT INTO "
            + "UserAccount (Name,Status,ErrorText) "
            + "VALUES (@Name,@Status,@ErrorText)";
        private const string CountUserAccountsSQL = "SELECT COUNT(1) FROM UserAccount";
        /// <summary>
        /// Processed means any status other than NoState and Processing; for example, 5 rows with 2
        /// in NoState and 1 in Processing count as 2 processed.
        /// </summary>
        private const string NumAccountsProcessedSQL = "SELECT COUNT(1) FROM UserAccount WHERE Status NOT IN (@NoState, @Processing)";
        private const string UpdateStatusForAllUserAccountsSQL = "UPDATE UserAccount SET Status=@Status";
        /// <summary>
        /// With LIMIT 1 and no ORDER BY, SQLite alone decides which matching row counts as first.
        /// </summary>
        private const string SelectIdOfFirstUserAccountWithStatusSQL = "SELECT UserAccountId FROM UserAccount WHERE Status=@Status LIMIT 1";
        private const string SelectIdOfFirstUnprocessedUserAccountSQL = "SELECT UserAccountId FROM UserAccount WHERE Status IN (@NoState, @Processing) LIMIT 1";
        private const string SelectAllAccountsSQL = "SELECT UserAccountId FROM UserAccount";
        
        /// <summary>
        /// Every command in this class is created on this connection, and the class never closes
        /// it.
        /// </summary>
        private SQLiteConnection _conn;
        #endregion


        public ActiveDirectoryNameListDB()
        {
            // Get Connection
            _conn = SQLiteDB.Connection.GetConnection();
        }

        #region IAccountListInitialiser implementation
        /// <summary>
        /// Initialise Account List
        /// </summary>
        /// <param name="names"></param>
        public void InitialiseAccountList(IEnumerable<string> names)
        {

            // The total is counted before MailboxFilter.FilterNames runs, so it can differ from
            // the number of rows inserted below.
            NXLogger.LogInfo(String.Format("Total user mail accounts found: {0}", names.Count()));
            // Filter resources and archive mailbox accounts, ignore user's request
            names = MailboxFilter.FilterNames(names);
            

            //Add account names to active user account list.
            using (SQLiteTransaction tx = _conn.BeginTransaction())
            {
                using (SQLiteCommand command = _conn.CreateCommand())
                {
                    // The delete and every insert run on this one command inside the transaction,
                    // so the new list replaces the old one only at Commit; if an insert throws,
                    // the transaction is disposed uncommitted and its changes are rolled back.
                    command.Transaction = tx;

                    // Clear account list.
                    command.CommandText = DeleteAllFromUserAccountSQL;
                    command.ExecuteNonQuery();

                    // Add account name to status list.
                    foreach (string name in names)
                    {
                        // The same command is reused for every name; its parameters are cleared
                        // first, so each insert binds only this name's values.
                        command.CommandText = InsertIntoUserAccountSQL;
                        command.Parameters.Clear();

                        command.Parameters.AddWithValue("@Name", name);
                        command.Parameters.AddWithValue("@Status", MailboxStatus.NoState);
                        command.Parameters.AddWithValue("@ErrorText", "");
                        command.ExecuteNonQuery();
                    }

                    tx.Commit();
                }
            }
        }
        #endregion

        #region IUserAccountList implementation
        public int NumAccounts
        {
            get
            {             
                 using (SQLiteCommand command = _conn.CreateCommand())
                {
                command.CommandText = CountUserAccountsSQL;
                // Each read runs a new COUNT query, and Convert.ToInt32 turns the scalar result
                // into the int this property exposes.
                return Convert.ToInt32(command.ExecuteScalar());
                }
            }
        }

        public List<IUserAccount> AllAccounts()
        {
            List<IUserAccount> list = new List<IUserAccount>();

            using (SQLiteCommand command = _conn.CreateCommand())
            {
                command.CommandText = SelectAllAccountsSQL;
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Builds one account object per row from its UserAccountId, in the order
                        // the reader returns the rows.
                        list.Add(UserAccountDB.FromUserAccountId(Convert.ToInt32(reader["UserAccountId"])));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Get First Unprocessed Account
        /// </summary>
        /// <returns></returns>
        public IUserAccount GetFirstUnprocessedAccount()
        {
            using (SQLiteCommand command = _conn.CreateCommand())
            {
                command.CommandText = SelectIdOfFirstUnprocessedUserAccountSQL;
                command.Parameters.AddWithValue("@NoState", MailboxStatus.NoState);
                command.Parameters.AddWithValue("@Processing", MailboxStatus.Processing);

                // ExecuteScalar gives null when no row is in NoState or Processing, and the method
                // then returns null instead of throwing.
                object id = command.ExecuteScalar();
                if (id == null)
                    return null;

                return UserAccountDB.FromUserAccountId(Convert.ToInt32(id));
            }
        }

        /// <summary>
        /// Get Nth Account
        /// </summary>
        /// <param name="nAccount"></param>
        /// <returns></returns>
        public IUserAccount NthAccount(int nAccount)
        {
            // Valid indexes run from 0 to NumAccounts minus 1; with 3 accounts, 0 to 2 pass, while
            // 3 or -1 throw. Reading NumAccounts here runs a COUNT query.
            if (nAccount >= NumAccounts || nAccount < 0)
            {
                throw new IndexOutOfRangeException("Invalid UserAccount index");
            }

            return UserAccountDB.FromIndex(nAccount);
        }

        public void ResetStatusForAccounts()
        {
            using (SQLiteCommand command = _conn.CreateCommand())
            {
                // Only Status is reset; ErrorText from an earlier run stays on each row.
                command.CommandText = UpdateStatusForAllUserAccountsSQL;
                command.Parameters.AddWithValue("@Status", MailboxStatus.NoState);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Store the result on the first user account that still has the given start status.
        /// </summary>
        public void MoveNext(MailboxStatus startStatus, MailboxResult result)
        {
            // If no account is in startStatus, nothing is assigned and the result is dropped.
            UserAccountDB account = GetFirstUserAccountDBWithStatus(startStatus);
            if (account != null)
            {
                account.EnumStatus = result.Status;
                account.ErrorText = result.ErrorText;
            }
        }

        public int NumAccountsProcessed
        {
            get
            {
                // The number of accounts processed is the number of accounts that are neither processing nor without state.
                using (SQLiteCommand command = _conn.CreateCommand())
                {
                    command.CommandText = NumAccountsProcessedSQL;
                    command.Parameters.AddWithValue("@NoState", MailboxStatus.NoState);
                    command.Parameters.AddWithValue("@Processing", MailboxStatus.Processing);

                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
        }

        public void SetScanFatalException()
        {
            // Set the first processing account to have a scan fatal exception.
            MailboxResult result = new MailboxResult();
            result.Status = MailboxStatus.ScanFatalException;

            // Only an account still in Processing gets ScanFatalException; if none is in
            // Processing, the call changes nothing.
            MoveNext(MailboxStatus.Processing, result);
        }
        #endregion


        private UserAccountDB GetFirstUserAccountDBWithStatus(MailboxStatus status)
        {
            using (SQLiteCommand command = _conn.CreateCommand())
            {
                command.CommandText = SelectIdOfFirstUserAccountWithStatusSQL;
                // The status is bound as its int value, so the query matches the numeric Status
                // column.
                command.Parameters.AddWithValue("@Status", (int) status);

                object id = command.ExecuteScalar();
                if (id == null)
                    return null;

                return UserAccountDB.FromUserAccountId(Convert.ToInt32(id));
            }
        }
    }
}
