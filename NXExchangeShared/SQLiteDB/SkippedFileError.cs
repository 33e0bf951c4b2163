/*
 * Property bag tallying one skipped-file error type: its total size, its file count and the Report
 * the tally is tied to.
 */
namespace NXExchangeShared.SQLiteDB
{
    public class SkippedFileError
	{
		private string mErrorTypeID;
		private long mSize;
		private long mCount;
		private Report mReport;

		public string ErrorTypeID
		{
			get { return mErrorTypeID;}
			set { mErrorTypeID = value;}
		}

		public long Size
		{
			get { return mSize;}
			set { mSize = value;}
		}

		public long Count
		{
			get { return mCount;}
			set { mCount = value;}
		}

		public Report Report
		{
			get { return mReport;}
			set { mReport = value;}
		}
	}
}
