/*
 * Describes an Exchange attachment through read-only name, original size, last-modified time,
 * inline flag and kind, which is either a file or an embedded item.
 */
using System;

namespace NXExchangeShared.Scanner
{
    public enum NXAttachmentType
    {
        FileAttachment,
        ItemAttachment
    }

    /// <summary>
    /// An abstraction for an exchange attachment.
    /// </summary>
    public interface INXAttachment
    {
        string Name { get; }

        int OrigSize { get; }

        DateTime LastModifiedTime { get; }

        bool IsInline { get; }

        NXAttachmentType Type { get; }
    }
}
