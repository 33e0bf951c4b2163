/*
 * Keeps a user-abort flag for report generation in the UserAbortGenerateReport column of the
 * CurrentJob table, reading or writing it on each property access through the connection from
 * SQLiteDB.Connection.GetConnection.
 */
using System;
using System.Data.SQLite;

namespace NXExchangeShared.Scanner
{
    public class UserAbortGenerateReportFlagDB : IUserAbortGenerateReportFlag
    {
        public UserAbortGenerateReportFlagDB()
        {
            _conn = SQLiteDB.Connection.GetConnection();
        }

        public bool UserAbortGenerateReport
        {
            get
            {
                using (SQLiteCommand cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT UserAbortGenerateReport FROM CurrentJob";

                    // ExecuteScalar gives the first column of the first row, or null when
                    // CurrentJob is empty; only a stored 1 reads as true, while no row, 0 or any
                    // other number reads as false.
                    object result = cmd.ExecuteScalar();
                    if (result != null)
                    {
                        int db = Convert.ToInt32(result);
                        if (0 == db)
                        {
                            return false;
                        }
                        else if (1 == db)
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }

            set
            {
                using (SQLiteCommand cmd = _conn.CreateCommand())
                {
                    // No WHERE clause, so every CurrentJob row is updated; with no row the write
                    // changes nothing.
                    cmd.CommandText = "UPDATE CurrentJob Set UserAbortGenerateReport = @UserAbortGenerateReport";
                    cmd.Parameters.AddWithValue("@UserAbortGenerateReport", value);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private SQLiteConnection _conn;
    }
}
