/*
 * Property bag for one mailbox record: a numeric ID, a name, a status ID and the Report it
 * references.
 */
namespace NXExchangeShared.SQLiteDB
{
    public class Mailbox
    {
        private long mMailboxID;
        private string mName;
        private Report mReport;
        private string mMailboxStatusID;

        public long MailboxID
        {
            get { return mMailboxID; }
            set { mMailboxID = value; }
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        /// <summary>
        /// A string key, of the same type as MailboxStatus.MailboxStatusID, rather than a numeric
        /// ID.
        /// </summary>
        public string MailboxStatusID
        {
            get { return mMailboxStatusID; }
            set { mMailboxStatusID = value; }
        }

        public Report Report
        {
            get { return mReport; }
            set { mReport = value; }
        }
    }
}
