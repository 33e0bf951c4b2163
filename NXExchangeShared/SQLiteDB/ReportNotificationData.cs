using System;
using SharedCS.Counters;

namespace NXExchangeShared.SQLiteDB
{
    /// <summary>
    /// Report Notification Data Class
    /// </summary>
    public class ReportNotificationData
    {
        /// <summary>
        /// ReportNotificationData constructor
        /// </summary>
        public ReportNotificationData()
        {
            // A new report starts with ID 0 and Unknown status, so 0 means the report has not been
            // stored yet.
            ReportID = 0;
            NumMailboxes = 0;
            // ReclaimedSpace is unsigned, so it cannot record a negative saving.
            ReclaimedSpace = 0;
            ReportStatus = ReportStatus.Unknown;
        }

        /// <summary>
        /// Report ID (long)
        /// </summary>
        public long ReportID
        {
            get;
            set;
        }

        /// <summary>
        /// Attribute of Number of Mailboxes (int)
        /// </summary>
        public int NumMailboxes
        {
            get;
            set;
        }

        /// <summary>
        /// Attribute of Reclaimed Space (ulong)
        /// </summary>
        public ulong ReclaimedSpace
        {
            get;
            set;
        }

        /// <summary>
        /// Attribute of Report Status (ReportStatus)
        /// </summary>
        public ReportStatus ReportStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Attribute of No Mailbox Processed which indicate report get generated with no process
        /// </summary>
        public bool NoMailboxProcessed
        {
            // Both flags stay false by default, because the constructor does not set them.
            get;
            set;
        }

        /// <summary>
        /// Attribute of No Mailbox Impersonated, which indicate No Mailbox been impersonated during the scan.
        /// </summary>
        public bool NoMailboxImpersonated
        {
            get;
            set;
        }
    }
}
