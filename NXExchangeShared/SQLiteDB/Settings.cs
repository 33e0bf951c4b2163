/*
 * Holds one set of image optimisation and hidden content options, with one property for each
 * column of the Config Settings table that the connection class creates. It adds SettingsID and a
 * Report reference, which have no matching column there. Every property is a plain get and set
 * over its backing field with no checks, so no range, such as a JPEG quality, is enforced here.
 * All option values are long, which matches the INTEGER columns, since System.Data.SQLite returns
 * those as Int64.
 */
namespace NXExchangeShared.SQLiteDB
{
    public class Settings
    {
        /// <summary>
        /// Links these settings to a Report object; within this class it is only stored and
        /// returned by the property.
        /// </summary>
        private Report mReport;

        /// <summary>
        /// No column of this name exists in the Settings table as created in the connection class.
        /// </summary>
        private long mSettingsID;
        private long mImgOptMSOResize;
        private long mImgOptMSOSize;
        private long mImgOptMSOJPEGQuality;
        private long mImgOptPDFResize;
        private long mImgOptPDFSize;
        private long mImgOptPDFJPEGQuality;
        private long mImgOptJPEGJPEGQuality;
        private long mHidContMSODiscardCropped;
        private long mHidContMSOFlattenEmbedded;
        private long mHidContPDFDeletePrivateData;
        private long mHidContJPEGRemoveEXIF;
        private long mHidContRemoveHidCont;
        private long mHidContOlderThan;
        private long mJPEGMinPixelSize;

        public Report Report
        {
            get { return mReport; }
            set { mReport = value; }
        }

        public long SettingsID
        {
            get { return mSettingsID; }
            set { mSettingsID = value; }
        }

        public long ImgOptMSOResize
        {
            get { return mImgOptMSOResize; }
            set { mImgOptMSOResize = value; }
        }

        public long ImgOptMSOSize
        {
            get { return mImgOptMSOSize; }
            set { mImgOptMSOSize = value; }
        }

        public long ImgOptMSOJPEGQuality
        {
            get { return mImgOptMSOJPEGQuality; }
            set { mImgOptMSOJPEGQuality = value; }
        }

        public long ImgOptPDFResize
        {
            get { return mImgOptPDFResize; }
            set { mImgOptPDFResize = value; }
        }

        public long ImgOptPDFSize
        {
            get { return mImgOptPDFSize; }
            set { mImgOptPDFSize = value; }
        }

        public long ImgOptPDFJPEGQuality
        {
            get { return mImgOptPDFJPEGQuality; }
            set { mImgOptPDFJPEGQuality = value; }
        }

        public long ImgOptJPEGJPEGQuality
        {
            get { return mImgOptJPEGJPEGQuality; }
            set { mImgOptJPEGJPEGQuality = value; }
        }

        public long HidContMSODiscardCropped
        {
            get { return mHidContMSODiscardCropped; }
            set { mHidContMSODiscardCropped = value; }
        }

        public long HidContMSOFlattenEmbedded
        {
            get { return mHidContMSOFlattenEmbedded; }
            set { mHidContMSOFlattenEmbedded = value; }
        }

        public long HidContPDFDeletePrivateData
        {
            get { return mHidContPDFDeletePrivateData; }
            set { mHidContPDFDeletePrivateData = value; }
        }

        public long HidContJPEGRemoveEXIF
        {
            get { return mHidContJPEGRemoveEXIF; }
            set { mHidContJPEGRemoveEXIF = value; }
        }

        public long HidContRemoveHidCont
        {
            get { return mHidContRemoveHidCont; }
            set { mHidContRemoveHidCont = value; }
        }

        public long HidContOlderThan
        {
            get { return mHidContOlderThan; }
            set { mHidContOlderThan = value; }
        }

        public long JPEGMinPixelSize
        {
            get { return mJPEGMinPixelSize; }
            set { mJPEGMinPixelSize = value; }
        }
    }
}
