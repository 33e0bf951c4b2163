/*
 * Property bag tallying one unsupported extension: an ID, the extension, total size, count and the
 * Report it is tied to. Its fields are declared after the properties that expose them.
 */
namespace NXExchangeShared.SQLiteDB
{
    public class Unsupported
    {
        public long UnsupportedID
        {
            get { return mUnsupportedID; }
            set { mUnsupportedID = value; }
        }

        public string Extension
        {
            get { return mExtension; }
            set { mExtension = value; }
        }

        public long Size
        {
            get { return mSize; }
            set { mSize = value; }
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

        private long mUnsupportedID;
        private string mExtension;
        private long mSize;
        private long mCount;
        private Report mReport;
    }
}
