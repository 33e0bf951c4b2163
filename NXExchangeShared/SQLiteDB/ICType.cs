using System;

namespace NXExchangeShared.SQLiteDB
{
    /// <summary>
    /// A plain data holder pairing an item counter type id with a 64-bit sequence value.
    /// </summary>
    public class ICType
    {
        private string mItemCounterTypeID;
        private Int64 mSequence;

        public ICType(string itemCounterTypeID, Int64 sequence)
        {
            this.mItemCounterTypeID = itemCounterTypeID;
            this.mSequence = sequence;
        }

        public string ItemCounterTypeID
        {
            get { return mItemCounterTypeID; }
        }

        public Int64 Sequence
        {
            get { return mSequence; }
        }
    }
}
