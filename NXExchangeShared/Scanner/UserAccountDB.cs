/*
 * Gives one row of the State UserAccount table an object view. Each property reads or writes its
 * column in the database every time it is used, and nothing is cached. Instances come from two
 * factories: one takes a known UserAccountId, and the other takes a zero-based row position and
 * first looks up the id with LIMIT 1 OFFSET. Every getter selects the whole row and picks one
 * column, and every setter updates one column, both on the shared connection from Connection.
 */
using System;
using System.Data.SQLite;
using NXActiveDirectory;
using SharedCS;
using NXExchangeShared.SQLiteDB;
using MailboxStatus = NXActiveDirectory.MailboxStatus;

namespace NXExchangeShared.Scanner
{
    class UserAccountDB : IUserAccount
    {
        const string SelectUserAccountIdByIndexSQL = "SELECT UserAccountId FROM UserAccount LIMIT 1 OFFSET @Index";
        const string SelectUserAccountByIdSQL = "SELECT * FROM UserAccount WHERE UserAccountId=@UserAccountId";
        /// <summary>
        /// The column name goes into the SQL text through string.Format because column names cannot
        /// be bound as parameters. Only the fixed names used by the properties below are passed in.
        /// </summary>
        const string UpdateUserAccountByIdSQL = "UPDATE UserAccount SET {0}=@Value WHERE UserAccountId=@UserAccountId";

        SQLiteConnection _conn;
        int _userAccountId;

        public static UserAccountDB FromUserAccountId(int userAccountId)
        {
            var userAccount = new UserAccountDB();
            userAccount._userAccountId = userAccountId;
            return userAccount;
        }

        public static UserAccountDB FromIndex(int nAccount)
        {
            var userAccount = new UserAccountDB();
            userAccount._userAccountId = userAccount.SelectUserAccountIdByIndex(nAccount);
            return userAccount;
        }

        UserAccountDB()
        {
            _conn = Connection.GetConnection();
        }

        private int SelectUserAccountIdByIndex(int nAccount)
        {
            using (SQLiteCommand cmd = _conn.CreateCommand())
            {
                cmd.CommandText = SelectUserAccountIdByIndexSQL;
                cmd.Parameters.AddWithValue("@Index", nAccount);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    // If no row matches, there is no current row, so reading a column fails rather
                    // than returning a default.
                    reader.Read();
                    return Convert.ToInt32(reader["UserAccountId"]);
                }
            }
        }

        private object SelectUserAccountFieldById(int userAccountId, string fieldName)
        {
            using (SQLiteCommand cmd = _conn.CreateCommand())
            {
                cmd.CommandText = SelectUserAccountByIdSQL;
                cmd.Parameters.AddWithValue("@UserAccountId", userAccountId);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    return reader[fieldName];
                }
            }
        }

        private void UpdateUserAccountById(string fieldName, object value)
        {
            using (SQLiteCommand cmd = _conn.CreateCommand())
            {
                cmd.CommandText = string.Format(UpdateUserAccountByIdSQL, fieldName);
                cmd.Parameters.AddWithValue("@UserAccountId", _userAccountId);
                cmd.Parameters.AddWithValue("@Value", value);
                cmd.ExecuteNonQuery();
            }
        }

        public MailboxStatus EnumStatus
        {
            get
            {
                // Status is stored as an integer column that defaults to 0; Convert narrows the
                // stored Int64 to int before the cast to MailboxStatus.
                return (MailboxStatus)Convert.ToInt32(SelectUserAccountFieldById(_userAccountId, "Status"));
            }
            set
            {
                UpdateUserAccountById("Status", (int)value);
            }
        }

        public string ErrorText
        {
            get
            {
                // Convert.ToString turns a database NULL into an empty string, so an ErrorText
                // that was never set reads as empty.
                return Convert.ToString(SelectUserAccountFieldById(_userAccountId, "ErrorText"));
            }
            set
            {
                UpdateUserAccountById("ErrorText", value);
            }
        }

        public string UserPrincipalName
        {
            get
            {
                // UserPrincipalName is stored in the Name column.
                return Convert.ToString(SelectUserAccountFieldById(_userAccountId, "Name"));
            }
            set
            {
                UpdateUserAccountById("Name", value);
            }
        }
    }
}
