using System;
using SharedCS.Counters;

namespace BellaLix
{
    /// <summary>
    /// Record of an attachment of a known type that the current settings did not pick for
    /// compression.
    /// </summary>
    public class OptNotSelectedData
    {
        private SupportedFileType.Type _fileType;
        private string _ext;
        private UInt64 _orgFileSize;

        public OptNotSelectedData(SupportedFileType.Type fileType, string ext, UInt64 fileSize)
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
