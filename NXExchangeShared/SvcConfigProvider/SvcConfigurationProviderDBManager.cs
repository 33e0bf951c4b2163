/*
 * Saves and loads the Exchange URL and Active Directory IP address in the single-row
 * ConfigProvider table, over the connection from SQLiteDB.Connection.GetConnection.
 * WriteConfigurationToDB replaces the stored row, and SvcConfigProvider wraps the current row in a
 * new SvcConfigurationProviderDB on each access.
 */
using System;
using System.Data.SQLite;

namespace NXExchangeShared.SvcConfigProvider
{
    public class SvcConfigurationProviderDBManager
    {
        public SvcConfigurationProviderDBManager()
        {
            _conn = SQLiteDB.Connection.GetConnection();
        }

        public void WriteConfigurationToDB(string exchangeURL, string activeDirectoryIPAddress)
        {
            // Delete and insert run in one transaction so the table ends with exactly one row; if
            // either step throws, the transaction is disposed without Commit and the old values
            // remain.
            using (SQLiteTransaction trans = _conn.BeginTransaction())
            {
                using (SQLiteCommand cmd = _conn.CreateCommand())
                {
                    cmd.Transaction = trans;

                    cmd.CommandText = "DELETE FROM ConfigProvider";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "INSERT INTO ConfigProvider (ExchangeURL, ActiveDirectoryIPAddress) VALUES (@ExchangeURL, @ActiveDirectoryIPAddress)";
                    cmd.Parameters.AddWithValue("@ExchangeURL", exchangeURL);
                    cmd.Parameters.AddWithValue("@ActiveDirectoryIPAddress", activeDirectoryIPAddress);
                    cmd.ExecuteNonQuery();

                    trans.Commit();
                }
            }
        }

        public ISvcConfigurationProvider SvcConfigProvider
        {
            get
            {
                using (SQLiteCommand cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM ConfigProvider";

                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // Only the first row is used. An empty table yields a provider with two
                        // empty strings, whose HasConfigurationData is false, rather than null.
                        if (reader.Read())
                        {
                            return new SvcConfigurationProviderDB(Convert.ToString(reader["ExchangeURL"]),
                                                                  Convert.ToString(reader["ActiveDirectoryIPAddress"]));
                        }
                        else
                        {
                            return new SvcConfigurationProviderDB(string.Empty, string.Empty);
                        }
                    }
                }
            }
        }

        private SQLiteConnection _conn;
    }
}
