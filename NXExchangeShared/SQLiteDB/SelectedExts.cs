/*
 * Ties one selected file extension to the report it belongs to. ConvertSelectedExts creates one of
 * these for each selected extension.
 */
namespace NXExchangeShared.SQLiteDB
{
    public class SelectedExts
    {
        // The Extensions matching the FileTypes
        // Attributes
        private Report mReport;
        private string mExtension;

        public Report Report
        {
            get { return mReport; }
            set { mReport = value; }
        }

        public string Extension
        {
            get { return mExtension; }
            set { mExtension = value; }
        }
    }
}
