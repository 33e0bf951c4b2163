// Stand-in for the Exchange Web Services client library and the Exchange server: attachments, each a file in
// its item's folder of the mailbox store (see Item.cs for the item.txt lines that describe them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class Attachment
    {
        internal Attachment(Item owner)
        {
            Owner = owner;
        }

        internal Item Owner { get; private set; }

        /// <summary>
        /// The attachment's file in the item folder; for an attachment not yet stored, Source is the file to add.
        /// </summary>
        internal string FileName { get; set; }

        internal string Source { get; set; }

        /// <summary>
        /// Item id and file name; null until the attachment is stored.
        /// </summary>
        public string Id { get; private set; }

        public string Name { get; set; }

        public int Size { get; private set; }

        public DateTime LastModifiedTime { get; private set; }

        public bool IsInline { get; set; }

        public string ContentId { get; set; }

        public string ContentLocation { get; set; }

        public string ContentType { get; set; }

        internal static Attachment Parse(Item owner, bool isItem, string line, string folder)
        {
            string[] parts = line.Split('|');
            Dictionary<string, string> options = parts.Skip(1).Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0].Trim(), p => 1 < p.Length ? p[1].Trim() : "");
            Func<string, string> get = key => options.ContainsKey(key) ? options[key] : null;
            Attachment attachment = isItem ? (Attachment)new ItemAttachment(owner) : new FileAttachment(owner) { IsContactPhoto = "true" == get("ContactPhoto") };
            attachment.FileName = parts[0].Trim();
            attachment.Name = get("Name") ?? attachment.FileName;
            attachment.ContentType = get("ContentType");
            attachment.ContentId = get("ContentId");
            attachment.ContentLocation = get("ContentLocation");
            attachment.IsInline = "true" == get("Inline");
            attachment.ReadFile(folder);
            return attachment;
        }

        internal string ToLine()
        {
            FileAttachment file = this as FileAttachment;
            return (null == file ? "ItemAttachment: " : "Attachment: ") + FileName + (Name != FileName && null != Name ? " | Name=" + Name : "") +
                (null != ContentType ? " | ContentType=" + ContentType : "") + (null != ContentId ? " | ContentId=" + ContentId : "") +
                (null != ContentLocation ? " | ContentLocation=" + ContentLocation : "") + (IsInline ? " | Inline=true" : "") +
                (null != file && file.IsContactPhoto ? " | ContactPhoto=true" : "");
        }

        /// <summary>
        /// Copies the added file into the item folder under a file name of its own.
        /// </summary>
        internal void Store(string folder)
        {
            string name = string.Concat((Name ?? Path.GetFileName(Source)).Select(c => 0 <= "/\\|".IndexOf(c) ? '_' : c));
            FileName = name;
            for (int n = 2; File.Exists(Path.Combine(folder, FileName)); n++)
            {
                FileName = n + "-" + name;
            }
            File.Copy(Source, Path.Combine(folder, FileName));
            Source = null;
            ReadFile(folder);
        }

        private void ReadFile(string folder)
        {
            FileInfo info = new FileInfo(Path.Combine(folder, FileName));
            Id = Owner.Id.UniqueId + "/" + FileName;
            Size = (int)info.Length;
            LastModifiedTime = info.LastWriteTime;
        }
    }

    public sealed class FileAttachment : Attachment
    {
        internal FileAttachment(Item owner) : base(owner)
        {
        }

        public bool IsContactPhoto { get; set; }

        /// <summary>
        /// Writes the attachment's content to the file, replacing it.
        /// </summary>
        public void Load(string fileName)
        {
            Owner.Service.Mailbox();
            File.Copy(Source ?? Path.Combine(Owner.Service.FullPath(Owner.Id.UniqueId), FileName), fileName, true);
        }
    }

    public class ItemAttachment : Attachment
    {
        internal ItemAttachment(Item owner) : base(owner)
        {
        }
    }

    public sealed class AttachmentCollection : IEnumerable<Attachment>
    {
        private Item _owner;

        internal AttachmentCollection(Item owner)
        {
            _owner = owner;
            Items = new List<Attachment>();
        }

        internal List<Attachment> Items { get; private set; }

        public int Count
        {
            get { return Items.Count; }
        }

        public Attachment this[int index]
        {
            get { return Items[index]; }
        }

        /// <summary>
        /// Appends a new attachment; the file is read when the item is updated.
        /// </summary>
        public FileAttachment AddFileAttachment(string fileName)
        {
            FileAttachment attachment = new FileAttachment(_owner) { Source = fileName, Name = Path.GetFileName(fileName) };
            Items.Add(attachment);
            _owner.Changed = true;
            return attachment;
        }

        public bool Remove(Attachment attachment)
        {
            bool removed = Items.Remove(attachment);
            _owner.Changed |= removed;
            return removed;
        }

        public IEnumerator<Attachment> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }
}
