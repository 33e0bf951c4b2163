using System;
using SharedCS.Counters;

namespace BellaLix
{
    /// <summary>
    /// Record of one compressed attachment; the saving is OriginalFileSize minus OptimizedFileSize,
    /// e.g. 500000 to 200000 saves 300000 bytes.
    /// </summary>
    public class OptSuccessData
    {
        public OptSuccessData(string filename, SupportedFileType.Type fileType, string ext, UInt64 originalFileSize, UInt64 optFileSize)
        {
            Filename = filename;
            FileType = fileType;
            Ext = ext;
            OriginalFileSize = originalFileSize;
            OptimizedFileSize = optFileSize;
        }

        public string Filename
        {
            get;
            set;
        }

        public SupportedFileType.Type FileType
        {
            get;
            set;
        }

        public string Ext
        {
            get;
            set;
        }

        public UInt64 OriginalFileSize
        {
            get;
            set;
        }

        public UInt64 OptimizedFileSize
        {
            get;
            set;
        }
    }
}
