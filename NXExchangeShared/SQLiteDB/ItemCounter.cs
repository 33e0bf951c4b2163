namespace NXExchangeShared.SQLiteDB
{
    /// <summary>
    /// Mirrors a State.ItemCounter row, where ItemCounterTypeID stands for the Name key column.
    /// Sizes and counts are longs to match SQLite's 64-bit INTEGER.
    /// </summary>
    public class ItemCounter
    {
        /// <summary>
        /// The matching column is the primary key, so each id has at most one stored row.
        /// </summary>
        private string mItemCounterTypeID;
        private long mItemSize;
        private long mAttachmentSize;
        private long mItemCount;
        private long mAttachmentCount;
        /// <summary>
        /// A reference to the related report; this class does not set it and does not keep it in
        /// step with any other object.
        /// </summary>
        private Report mReport;

        /// <summary>
        /// Contains the type of counter being used
        /// </summary>
        public string ItemCounterTypeID
        {
            get { return mItemCounterTypeID; }
            set { mItemCounterTypeID = value; }
        }

        /// <summary>
        /// Contains the total item size
        /// </summary>
        public long ItemSize
        {
            get { return mItemSize; }
            set { mItemSize = value; }
        }

        /// <summary>
        /// Contains the total attachment size
        /// </summary>
        public long AttachmentSize
        {
            get { return mAttachmentSize; }
            set { mAttachmentSize = value; }
        }

        /// <summary>
        /// Contains the total item count
        /// </summary>
        public long ItemCount
        {
            get { return mItemCount; }
            set { mItemCount = value; }
        }

        /// <summary>
        /// Contains the total attachment count
        /// </summary>
        public long AttachmentCount
        {
            get { return mAttachmentCount; }
            set { mAttachmentCount = value; }
        }

        /// <summary>
        /// Contains the record of a single report
        /// </summary>
        public Report Report
        {
            get { return mReport; }
            set { mReport = value; }
        }


    }
}
