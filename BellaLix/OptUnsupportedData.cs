using System;
using SharedCS.Counters;

namespace BellaLix
{
    /// <summary>
    /// Record of an attachment whose file type cannot be compressed, kept for reporting by type,
    /// extension and size.
    /// </summary>
    public class OptUnsupportedData
    {
        private SupportedFileType.Type _fileType;
        private string _ext;
        private UInt64 _orgFileSize;

        public OptUnsupportedData(SupportedFileType.Type fileType, string ext, UInt64 fileSize)
        {
            _fileType = fileType;
            _ext = ext;
            _orgFileSize = fileSize;
        }
        public SupportedFileType.Type FileType { get { return _fileType; } set { _fileType = value; } }
        public string Ext { get { return _ext; } set { _ext = value; } }
        public UInt64 OriginalFileSize { get { return _orgFileSize; } set { _orgFileSize = value; } }
    }
}
