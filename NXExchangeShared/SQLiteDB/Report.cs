/*
 * Property bag for one report record, the object that FTSettings, Mailbox, SkippedFileError,
 * Totals and Unsupported point to through their Report property. It carries the run's name and
 * connection details, EWS URL, host and user name, plus its running time, completion time,
 * application version and a status code.
 */
namespace NXExchangeShared.SQLiteDB
{
    public class Report
    {
        private long mReportID;
        /// <summary>
        /// Whole seconds, held as long.
        /// </summary>
        private long mRunningTimeSeconds;
        private string mName;
        private string mEWSURL;
        private string mHost;
        private string mUsername;
        /// <summary>
        /// Kept as a string, so no date parsing or formatting happens in this class.
        /// </summary>
        private string mCompletedDateTime;
        private string mAppVersion;
        private long mReportStatus;

        public long ReportID
        {
            get { return mReportID; }
            set { mReportID = value; }
        }

        public long RunningTimeSeconds
        {
            get { return mRunningTimeSeconds; }
            set { mRunningTimeSeconds = value; }
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public string EWSURL
        {
            get { return mEWSURL; }
            set { mEWSURL = value; }
        }

        public string Host
        {
            get { return mHost; }
            set { mHost = value; }
        }

        public string Username
        {
            get { return mUsername; }
            set { mUsername = value; }
        }

        public string CompletedDateTime
        {
            get { return mCompletedDateTime; }
            set { mCompletedDateTime = value; }
        }

        public string AppVersion
        {
            get { return mAppVersion; }
            set { mAppVersion = value; }
        }

        public long ReportStatus
        {
            get { return mReportStatus; }
            set { mReportStatus = value; }
        }
    }
}
