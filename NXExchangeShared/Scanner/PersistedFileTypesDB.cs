using System;
using System.Collections.Generic;
using System.Data.SQLite;
using SharedCS.FileTypes;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// The file type settings kept in the Config.FileTypeSettings row and the Config.SelectedExtensions
    /// rows, on the shared connection. Every property reads or writes the database directly.
    /// </summary>
    public class PersistedFileTypesDB : IFileTypesValuesMutable
    {
        public PersistedFileTypesDB()
        {
            _conn = SQLiteDB.Connection.GetConnection();
        }

        public bool IncludeReadOnlyFiles { get { return 0 != Read("IncludeReadOnlyFiles"); } }
        public bool IncludeFilesInZip { get { return 0 != Read("IncludeFilesInZip"); } }

        public int ImgOptOlderThan
        {
            get { return Read("ImgOptOlderThan"); }
            set
            {
                using (SQLiteCommand cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "UPDATE [Config].[FileTypeSettings] SET ImgOptOlderThan = @ImgOptOlderThan";
                    cmd.Parameters.AddWithValue("@ImgOptOlderThan", value);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public IEnumerable<ExtensionType> SelectedFileExtensions
        {
            get
            {
                List<ExtensionType> extensions = new List<ExtensionType>();
                using (SQLiteCommand cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT Extension FROM [Config].[SelectedExtensions]";
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            extensions.Add(new ExtensionType(reader.GetString(0)));
                        }
                    }
                }
                return extensions;
            }
        }

        /// <summary>
        /// The column's value in the first row; 0 when there is no row.
        /// </summary>
        private int Read(string column)
        {
            using (SQLiteCommand cmd = _conn.CreateCommand())
            {
                cmd.CommandText = "SELECT " + column + " FROM [Config].[FileTypeSettings] LIMIT 1";
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        private SQLiteConnection _conn;
    }
}
