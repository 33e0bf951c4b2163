/*
 * Pairs an error type id string with a 64-bit sequence number. The constructor sets both, and both
 * can be changed later through their properties.
 */
using System;

namespace NXExchangeShared.SQLiteDB
{
    public class ErrorType
    {

        private string mErrorTypeID;
        private Int64 mSequence;

        public ErrorType(string errorTypeID, Int64 sequence)
        {
            this.mErrorTypeID = errorTypeID;
            this.mSequence = sequence;
        }

        /// <summary>
        /// State condition for the error type
        /// </summary>
        public string ErrorTypeID
        {
            get { return mErrorTypeID; }
            set { mErrorTypeID = value; }
        }

        public Int64 Sequence
        {
            get { return mSequence; }
            set { mSequence = value; }
        }
    }
}
