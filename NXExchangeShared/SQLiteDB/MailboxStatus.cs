/*
 * Internal pair of a string status ID and a long sequence, set by the constructor and still
 * writable afterwards through both properties.
 */
namespace NXExchangeShared.SQLiteDB
{
    internal class MailboxStatus
	{
        private string mMailboxStatusID;
        private long mSequence;

        public MailboxStatus(string mailboxStatusID, long sequence)
        {
            mMailboxStatusID = mailboxStatusID;
            mSequence = sequence;
        }

        public string MailboxStatusID
		{
			get { return mMailboxStatusID;}
			set { mMailboxStatusID = value;}
		}

		public long Sequence
		{
			get { return mSequence;}
			set { mSequence = value;}
		}
	}
}
