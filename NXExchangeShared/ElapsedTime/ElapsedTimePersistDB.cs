/*
 * Keeps two tick counts in the single-row SQLite table ElapsedTimeProvider: an elapsed time and
 * the time stamp of its last update. The constructor takes its connection from
 * SQLiteDB.Connection.GetConnection, and both methods run on that connection. WriteElapsedTime
 * replaces the row and ReadElapsedTime returns it, so a read after a write gets the values last
 * written.
 */
using System;
using System.Data.SQLite;

namespace NXExchangeShared.ElapsedTime
{
    public class ElapsedTimePersistDB : IElapsedTimePersist
    {
        public ElapsedTimePersistDB()
        {
            _conn = SQLiteDB.Connection.GetConnection();
        }

        /// <summary>
        /// Both outputs are zero when the table is empty; otherwise only the first row returned is
        /// read.
        /// </summary>
        public void ReadElapsedTime(out long lastRecordedElapsedTimeTicks, out long lastRecordedTimeStampTicks)
        {
            lastRecordedElapsedTimeTicks = 0;
            lastRecordedTimeStampTicks = 0;

            using (SQLiteCommand cmd = _conn.CreateCommand())
            {
                cmd.CommandText = "SELECT * FROM ElapsedTimeProvider";

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        lastRecordedElapsedTimeTicks = Convert.ToInt64(reader["ElapsedTime"]);
                        lastRecordedTimeStampTicks = Convert.ToInt64(reader["LastUpdate"]);
                    }
                }
            }
        }

        public void WriteElapsedTime(long lastRecordedElapsedTimeTicks, long lastRecordedTimeStampTicks)
        {
            // Delete and insert share one transaction, so the table ends with one row; if either
            // command throws, the transaction is disposed without Commit and the previous row
            // stays.
            using (SQLiteTransaction trans = _conn.BeginTransaction())
            {
                using (SQLiteCommand cmd = _conn.CreateCommand())
                {
                    cmd.Transaction = trans;

                    cmd.CommandText = "DELETE FROM ElapsedTimeProvider";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "INSERT INTO ElapsedTimeProvider (ElapsedTime, LastUpdate) VALUES (@ElapsedTime, @LastUpdate)";
                    cmd.Parameters.AddWithValue("@ElapsedTime", lastRecordedElapsedTimeTicks);
                    cmd.Parameters.AddWithValue("@LastUpdate", lastRecordedTimeStampTicks);
                    cmd.ExecuteNonQuery();

                    trans.Commit();
                }
            }
        }

        private SQLiteConnection _conn;
    }

}
