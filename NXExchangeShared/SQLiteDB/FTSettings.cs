/*
 * Property bag for one stored file-type settings record: an ID, two inclusion values, an
 * image-optimisation age value and the Report it references.
 */
namespace NXExchangeShared.SQLiteDB
{
    public class FTSettings
    {
        /// <summary>
        /// The inclusion options are held as long values rather than bool.
        /// </summary>
        private long mIncludeReadOnlyFiles;
        private long mIncludeFilesInZip;
        private long mImgOptOlderThan;
        private long mFTSettingsID;
        private Report mReport;

        public long FTSettingsID
        {
            get { return mFTSettingsID;}
            set { mFTSettingsID = value;}
        }

        public long IncludeReadOnlyFiles
        {
            get { return mIncludeReadOnlyFiles;}
            set { mIncludeReadOnlyFiles = value;}
        }

        public long IncludeFilesInZip
        {
            get { return mIncludeFilesInZip;}
            set { mIncludeFilesInZip = value;}
        }

        public long ImgOptOlderThan
        {
            get { return mImgOptOlderThan;}
            set { mImgOptOlderThan = value;}
        }

        public Report Report
        {
            get { return mReport;}
            set { mReport = value;}
        }
    }
}
