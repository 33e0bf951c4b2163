using System;
using System.Data.SQLite;

namespace NXExchangeShared.SQLiteDB
{
    public static class ReportLocator
    {
        private static string DBDirectoryRelativePath = "\\Valmeria\\NXPowerLite for Exchange v7";
        private static string dbConnection_ = Properties.Resources.ExchangeScanDBConnectionString;

        /// <summary>
        /// Get the Location of the Report
        /// </summary>
        /// <returns></returns>
        public static string ReportLocation
        {
            get
            {
                String commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // The format string's {0} receives the report database's path, so this returns a
                // full connection string rather than a bare path.
                return string.Format(dbConnection_, commonAppDataPath + DBDirectoryRelativePath + "\\NXExchangeReport.db");
            }
        }
    }
}
