/*
 * Holds one file type record: a string ID, a numeric sequence and a name. The constructor sets all
 * three, and each can be changed later through its property. No value is checked, so nulls or
 * repeated IDs pass through unchanged.
 */
namespace NXExchangeShared.SQLiteDB
{
    public class FileType
    {
        private string mFileTypeID;
        private long mSequence;
        private string mName;

        public FileType(string fileTypeID, long sequence, string name)
        {
            mFileTypeID = fileTypeID;
            mSequence = sequence;
            mName = name;
        }

        public string FileTypeID
        {
            get { return mFileTypeID; }
            set { mFileTypeID = value; }
        }

        public long Sequence
        {
            get { return mSequence; }
            set { mSequence = value; }
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

    }
}
