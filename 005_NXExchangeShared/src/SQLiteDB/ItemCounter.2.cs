namespace NXExchangeShared.SQLiteDB
{
    /// <summary>
    /// Totals for one item counter type in a report; sizes are in bytes.
    /// </summary>
    public class ItemCounter
    {
        private Report mReport;
        private string mItemCounterTypeID;
        private long mItemCount;
        private long mItemSize;
        private long mAttachmentCount;
        private long mAttachmentSize;

        public Report Report
        {
            get { return mReport; }
            set { mReport = value; }
        }

        public string ItemCounterTypeID
        {
            get { return mItemCounterTypeID; }
            set { mItemCounterTypeID = value; }
        }

        public long ItemCount
        {
            get { return mItemCount; }
            set { mItemCount = value; }
        }

        public long ItemSize
        {
            get { return mItemSize; }
            set { mItemSize = value; }
        }

        public long AttachmentCount
        {
            get { return mAttachmentCount; }
            set { mAttachmentCount = value; }
        }

        public long AttachmentSize
        {
            get { return mAttachmentSize; }
            set { mAttachmentSize = value; }
        }
    }
}
