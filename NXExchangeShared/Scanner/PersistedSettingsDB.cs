using System;
using System.Data.SQLite;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// The optimisation settings kept in the Config.Settings row, on the shared connection. Every
    /// property reads or writes the database directly.
    /// </summary>
    public class PersistedSettingsDB : SharedCS.Settings.ISettingsValuesMutable
    {
        public PersistedSettingsDB()
        {
            _conn = SQLiteDB.Connection.GetConnection();
        }

        public bool HidContMSODiscardCropped { get { return 0 != Read("HidContMSODiscardCropped"); } }
        public bool HidContMSOFlattenEmbedded { get { return 0 != Read("HidContMSOFlattenEmbedded"); } }
        public bool HidContPDFDeletePrivateData { get { return 0 != Read("HidContPDFDeletePrivateData"); } }
        public bool HidContJPEGRemoveEXIF { get { return 0 != Read("HidContJPEGRemoveEXIF"); } }
        public bool HidContRemoveHidCont { get { return 0 != Read("HidContRemoveHidCont"); } }
        public bool ImgOptMSOResize { get { return 0 != Read("ImgOptMSOResize"); } }
        public bool ImgOptPDFResize { get { return 0 != Read("ImgOptPDFResize"); } }
        public int ImgOptMSOSize { get { return Read("ImgOptMSOSize"); } }
        public int ImgOptMSOJPEGQuality { get { return Read("ImgOptMSOJPEGQuality"); } }
        public int ImgOptPDFSize { get { return Read("ImgOptPDFSize"); } }
        public int ImgOptPDFJPEGQuality { get { return Read("ImgOptPDFJPEGQuality"); } }
        public int ImgOptJPEGJPEGQuality { get { return Read("ImgOptJPEGJPEGQuality"); } }
        public int HidContOlderThan { get { return Read("HidContOlderThan"); } }

        public int JPEGMinPixelSize
        {
            get { return Read("JPEGMinPixelSize"); }
            set
            {
                using (SQLiteCommand cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "UPDATE [Config].[Settings] SET JPEGMinPixelSize = @JPEGMinPixelSize";
                    cmd.Parameters.AddWithValue("@JPEGMinPixelSize", value);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The column's value in the first row; 0 when there is no row.
        /// </summary>
        private int Read(string column)
        {
            using (SQLiteCommand cmd = _conn.CreateCommand())
            {
                cmd.CommandText = "SELECT " + column + " FROM [Config].[Settings] LIMIT 1";
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        private SQLiteConnection _conn;
    }
}
