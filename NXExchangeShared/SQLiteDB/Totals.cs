/*
 * Property bag of per-file-type totals tied to a Report: a size before, a size after and a count.
 */
namespace NXExchangeShared.SQLiteDB
{
    public class Totals
    {
        private string mFileTypeID;
        private long mAfterSize;
        private long mBeforeSize;
        private long mCount;
        private Report mReport;

        public string FileTypeID
        {
            get { return mFileTypeID; }
            set { mFileTypeID = value; }
        }

        public long AfterSize
        {
            get { return mAfterSize; }
            set { mAfterSize = value; }
        }

        /// <summary>
        /// The before-size value is exposed under the property name BeforSize, backed by
        /// mBeforeSize.
        /// </summary>
        public long BeforSize
        {
            get { return mBeforeSize; }
            set { mBeforeSize = value; }
        }

        public long Count
        {
            get { return mCount; }
            set { mCount = value; }
        }

        public Report Report
        {
            get { return mReport; }
            set { mReport = value; }
        }
    }
}
