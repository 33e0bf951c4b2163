using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Security.AccessControl;
using System.IO;
using Valmeria.SQLiteVersionUpdater;
using System.Security.Principal;
using SharedCS;

namespace NXExchangeShared.SQLiteDB
{
    /// <summary>
    /// The class to connec to the SQLiteDB. [Singleton Class]
    /// </summary>
    public static partial class Connection
    {
        private const string ReportDBItemCounterTypesSQL = "SELECT Name FROM ItemCounterType";
        private const string ReportDBItemCounterTypesQuantitySQL = "SELECT COUNT(Name) FROM ItemCounterType ";

        /// <summary>
        /// Set before the static constructor body runs, so mDB is ready for the updater.
        /// </summary>
        private static string mDB = new SQLiteConnectionStringBuilder(ReportLocator.ReportLocation).DataSource;

        static Connection()
        {
            NXLogger.LogInfo("Static Constructor Connection, mDB=" + mDB);
            System.Diagnostics.Debug.WriteLine("Static Constructor Connection, mDB=" + mDB);
            // Don't throw exceptions off the back of a static constructor as
            // TypeInitializationExceptions are hard to figure out!
            try
            {
                // Creates or upgrades the report database schema before any connection is handed
                // out.
                var creator = new Valmeria.SQLiteVersionUpdater.DBUpdaterBuilder(
                     mDB, NXExchangeShared.Properties.Resources.ExchangeScanDBConnectionString             
                );
                var updater = creator.GetUpdater();
                updater.Update();
            }
            catch (System.IO.IOException e)
            {
                // We couldn't create the DB (while the UpdateDB() (while we open the dbfile) couldn't fail)-> why?
                NXLogger.LogException(e);
                throw;
            }
            catch (UnauthorizedAccessException e)
            {
                NXLogger.LogException(e);
                throw;
            }
            catch (DBUpdaterIsUpdatedException)
            {
                // If the db is up-to-date, do nothing.
                NXLogger.LogInfo("Updater is up to date.");
                return;
            }
            catch (DBUpdaterVersionMismatchException e)
            {
                // ALERT: the database on disk is newer then this application. This is what downgrades look like by the way.
                NXLogger.LogException(e, false, "LATEST REPORT DATABASE VERSION", e.Version.ToString());
                throw;
            }
            catch (DBUpdaterVersionMajorMismatchException e)
            {
                // Temporarily (for v6), until we have an update process, throw an exception to guard against introducing the db hole
                NXLogger.LogException(e);
                throw;
            }
            catch (DBUpdaterFatalException e)
            {
                // Something went really wrong. Shut  down.
                NXLogger.LogException(e);
                throw;
            }
            catch (Exception e)
            {
                NXLogger.LogException(e);
            }
        }

        public static SQLiteConnection GetReportConnection()
        {
            // The caller owns the open connection and must dispose it.
            SQLiteConnection conn = new SQLiteConnection(string.Format(Properties.Resources.ExchangeScanDBConnectionString, mDB));
            conn.Open();
            return conn;
        }

        public static List<string> ItemCountersTypeNames()
        {
            using (SQLiteConnection conn = GetReportConnection())
            {
                using (SQLiteCommand itemCounterTypesCommand = conn.CreateCommand())
                {
                    itemCounterTypesCommand.CommandText = ReportDBItemCounterTypesSQL;
                    using (SQLiteDataReader reader = itemCounterTypesCommand.ExecuteReader())
                    {
                        List<string> itemCounterTypeNames = new List<string>();
                        while (reader.Read())
                        {
                            itemCounterTypeNames.Add(reader["Name"] as string);
                        }
                        return itemCounterTypeNames;
                    }
                }
            }
        }

        public static int ItemCountersTypesQuantity()
        {
            using (SQLiteConnection conn = GetReportConnection())
            {
                using (SQLiteCommand itemCounterTypesCommand = conn.CreateCommand())
                {
                    itemCounterTypesCommand.CommandText = ReportDBItemCounterTypesQuantitySQL;
                    // COUNT always returns one row, so this yields 0 for an empty table.
                    return Convert.ToInt32(itemCounterTypesCommand.ExecuteScalar());
                }
            }
        }
    }
}
