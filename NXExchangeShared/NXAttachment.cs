/*
 * Immutable value type describing one Exchange attachment by name, size, last-modified time,
 * inline flag and kind, file or item. NXAttachmentsHelper builds these from EWS attachments and
 * returns them as INXAttachment.
 */
using System;
using NXExchangeShared.Scanner;
using Microsoft.Exchange.WebServices.Data;

namespace NXExchangeShared
{
    public struct NXAttachment : INXAttachment
    {
        public NXAttachment(string name, int size, DateTime lastModifiedTime, bool isInline, NXAttachmentType type)
        {
            _name = name;
            _size = size;
            _lastModifiedTime = lastModifiedTime;
            _isInline = isInline;
            _type = type;
        }

        public string Name { get { return _name; } }

        /// <summary>
        /// Returns the size given to the constructor, which NXAttachmentsHelper takes from the EWS
        /// attachment's Size.
        /// </summary>
        public int OrigSize { get { return _size; } }

        public DateTime LastModifiedTime { get { return _lastModifiedTime; } }

        public bool IsInline { get { return _isInline; } }

        public NXAttachmentType Type { get { return _type; } }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Equal only when the other object is exactly an NXAttachment and all five values match;
        /// Name is compared with ordinal, case-sensitive string equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != this.GetType()) return false;

            NXAttachment other = (NXAttachment)obj;

            if (!other.Name.Equals(this.Name)) return false;
            if (!other.OrigSize.Equals(this.OrigSize)) return false;
            if (!other.LastModifiedTime.Equals(this.LastModifiedTime)) return false;
            if (!other.IsInline.Equals(this.IsInline)) return false;
            if (!other.Type.Equals(this.Type)) return false;

            return true;
        }

        readonly string _name;
        readonly int _size;
        readonly DateTime _lastModifiedTime;
        readonly bool _isInline;
        readonly NXAttachmentType _type;
    }
}
