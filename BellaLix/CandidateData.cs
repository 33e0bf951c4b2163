using System;

namespace BellaLix
{
    /// <summary>
    /// Size figures for an item; sizes are in bytes and the attachment count is signed.
    /// </summary>
    public class CandidateData
    {
        private UInt64 _itemSize;
        private long _attachmentCount;
        private UInt64 _attachmentSize;

        public UInt64 ItemSize { get { return _itemSize; } set { _itemSize = value; } }
        public long AttachmentCount { get { return _attachmentCount; } set { _attachmentCount = value; } }
        public UInt64 AttachmentSize { get { return _attachmentSize; } set { _attachmentSize = value; } }
    }
}
