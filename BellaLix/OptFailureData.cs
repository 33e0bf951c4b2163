using System;
using SharedCS.Counters;

namespace BellaLix
{
    /// <summary>
    /// Record of one attachment that failed to compress, carrying its type, extension, original
    /// size in bytes and the mapped report code.
    /// </summary>
    public class OptFailureData
    {
        private SupportedFileType.Type _fileType;
        private string _ext;
        private UInt64 _orgFileSize;
        private ErrorCodes.ErrorCode _errorCode;

        /// <summary>
        /// Values are stored as given; no check is made on a null extension or a zero size.
        /// </summary>
        public OptFailureData(SupportedFileType.Type fileType, string ext, UInt64 fileSize, ErrorCodes.ErrorCode errorCode)
        {
            _fileType = fileType;
            _ext = ext;
            _orgFileSize = fileSize;
            _errorCode = errorCode;
        }
        public SupportedFileType.Type FileType { get { return _fileType; } set { _fileType = value; } }
        public string Ext { get { return _ext; } set { _ext = value; } }
        public UInt64 OriginalFileSize { get { return _orgFileSize; } set { _orgFileSize = value; } }
        public ErrorCodes.ErrorCode ErrorCode { get { return _errorCode; } set { _errorCode = value; } }


    }
}
