// Stand-in for the Exchange Web Services client library and the Exchange server: items of the mailbox store
// (see ExchangeService.cs). An item is a folder <name>.item holding its attachment files and item.txt, lines
// of "Key: value": Kind (Message, the default, or anything else for a non-mail item), Subject, Sender,
// ReceivedBy, Sent, Received, Created, LastModified (local times, yyyy-MM-dd HH:mm[:ss[.fffffff]]; LastModified
// defaults to item.txt's time), IsRead (true/false), ConversationId, one "Attachment: <file>[ | Key=value...]"
// or "ItemAttachment: <file>[ | ...]" line per attachment in order (keys Name, ContentType, ContentId,
// ContentLocation, Inline, ContactPhoto), "Property: <property set GUID> | <name> | <base64 bytes>" per
// extended property, and "Fail: <HTTP status code | Timeout | ServiceError name>" to make Update fail.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Item
    {
        private List<string> _lines = new List<string>();
        private List<Attachment> _stored = new List<Attachment>();
        private string _fail;

        internal Item(ExchangeService service)
        {
            Service = service;
            Attachments = new AttachmentCollection(this);
            ExtendedProperties = new ExtendedPropertyCollection();
        }

        internal ExchangeService Service { get; private set; }

        /// <summary>
        /// Set by changes that Update has to write to the store.
        /// </summary>
        internal bool Changed { get; set; }

        public ItemId Id { get; private set; }

        public AttachmentCollection Attachments { get; private set; }

        public bool HasAttachments
        {
            // Counted from Attachments, so it follows additions and removals at once, before
            // Update; the library reports the value loaded from the server.
            get { return 0 < Attachments.Count; }
        }

        public int Size { get; private set; }

        public DateTime DateTimeCreated { get; private set; }

        public DateTime DateTimeSent { get; private set; }

        public DateTime DateTimeReceived { get; private set; }

        public DateTime LastModifiedTime { get; private set; }

        public ConversationId ConversationId { get; private set; }

        /// <summary>
        /// Read-only here; the library lets callers set Subject and saves it on Update.
        /// </summary>
        public string Subject { get; private set; }

        public ExtendedPropertyCollection ExtendedProperties { get; private set; }

        /// <summary>
        /// propertySet is ignored and every stored property is loaded; the library loads only the
        /// requested properties and throws when one that was not loaded is read.
        /// </summary>
        public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            Item item = Load(service, service.Mailbox(), id.UniqueId);
            if (null == item)
            {
                throw new ServiceResponseException(ServiceError.ErrorItemNotFound, ExchangeService.ItemNotFound);
            }
            return item;
        }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            ExtendedProperty property = ExtendedProperties.FirstOrDefault(p => p.PropertyDefinition.Name == extendedPropertyDefinition.Name &&
                p.PropertyDefinition.PropertySetId == extendedPropertyDefinition.PropertySetId);
            if (null == property)
            {
                property = new ExtendedProperty(extendedPropertyDefinition);
                ExtendedProperties.Items.Add(property);
            }
            property.Value = value;
            Changed = true;
        }

        /// <summary>
        /// Writes removed and added attachments and the extended properties to the store.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            Service.Mailbox();
            if (null != _fail)
            {
                throw Service.Failure(_fail);
            }
            if (!Changed)
            {
                return;
            }
            string folder = Service.FullPath(Id.UniqueId);
            foreach (Attachment removed in _stored.Except(Attachments))
            {
                File.Delete(Path.Combine(folder, removed.FileName));
            }
            foreach (Attachment added in Attachments.Where(a => null == a.Id))
            {
                added.Store(folder);
            }
            LastModifiedTime = DateTime.Now;
            _lines.RemoveAll(l => "LastModified" == Split(l).Key);
            _lines.Add("LastModified: " + LastModifiedTime.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture));
            string file = Path.Combine(folder, "item.txt");
            File.WriteAllLines(file, _lines.Concat(Attachments.Select(a => a.ToLine())).Concat(ExtendedProperties.Select(p => p.ToLine())));
            _stored = Attachments.ToList();
            Size = (int)(new FileInfo(file).Length + _stored.Sum(a => a.Size));
            Changed = false;
        }

        /// <summary>
        /// Reads the item with this id from the store; null when the mailbox holds no such item.
        /// </summary>
        internal static Item Load(ExchangeService service, string mailbox, string id)
        {
            string folder = service.FullPath(id);
            string file = Path.Combine(folder, "item.txt");
            if (!ExchangeService.InMailbox(mailbox, id) || !File.Exists(file))
            {
                return null;
            }
            string[] text = File.ReadAllLines(file);
            List<KeyValuePair<string, string>> lines = text.Select(Split).ToList();
            Func<string, string> get = key => lines.Where(l => l.Key == key).Select(l => l.Value).FirstOrDefault();
            Item item = "Message" == (get("Kind") ?? "Message") ? new EmailMessage(service) : new Item(service);
            item.Id = new ItemId(id);
            item.Subject = get("Subject");
            item.DateTimeSent = Time(get("Sent"));
            item.DateTimeReceived = Time(get("Received"));
            item.DateTimeCreated = Time(get("Created"));
            item.LastModifiedTime = null != get("LastModified") ? Time(get("LastModified")) : File.GetLastWriteTime(file);
            item.ConversationId = new ConversationId(get("ConversationId") ?? "");
            item._fail = get("Fail");
            EmailMessage message = item as EmailMessage;
            if (null != message)
            {
                message.IsRead = "true" == (get("IsRead") ?? "").ToLowerInvariant();
                message.Sender = new EmailAddress(get("Sender"));
                message.ReceivedBy = new EmailAddress(get("ReceivedBy"));
            }
            for (int i = 0; i < text.Length; i++)
            {
                KeyValuePair<string, string> line = lines[i];
                if ("Attachment" == line.Key || "ItemAttachment" == line.Key)
                {
                    item._stored.Add(Attachment.Parse(item, "ItemAttachment" == line.Key, line.Value, folder));
                }
                else if ("Property" == line.Key)
                {
                    item.ExtendedProperties.Items.Add(ExtendedProperty.Parse(line.Value));
                }
                else
                {
                    item._lines.Add(text[i]);
                }
            }
            item.Attachments.Items.AddRange(item._stored);
            item.Size = (int)(new FileInfo(file).Length + item._stored.Sum(a => a.Size));
            return item;
        }

        private static KeyValuePair<string, string> Split(string line)
        {
            int colon = line.IndexOf(':');
            return colon < 0 ? new KeyValuePair<string, string>(line, "")
                : new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
        }

        private static DateTime Time(string value)
        {
            return null == value ? DateTime.MinValue : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
        }
    }

    public class EmailMessage : Item
    {
        internal EmailMessage(ExchangeService service) : base(service)
        {
        }

        /// <summary>
        /// Callers cannot set IsRead here; the library gives it a public setter and saves the
        /// change on Update.
        /// </summary>
        public bool IsRead { get; internal set; }

        public EmailAddress Sender { get; internal set; }

        public EmailAddress ReceivedBy { get; internal set; }
    }

    public class EmailAddress
    {
        private string _address;

        internal EmailAddress(string address)
        {
            _address = address;
        }

        public override string ToString()
        {
            return _address ?? "";
        }
    }

    public enum ConflictResolutionMode
    {
        AutoResolve
    }

    public enum SortDirection
    {
        Ascending
    }

    /// <summary>
    /// Items come back by LastModifiedTime ascending, the one order callers ask for.
    /// </summary>
    public sealed class OrderByCollection
    {
        internal OrderByCollection()
        {
        }

        public void Add(PropertyDefinitionBase propertyDefinition, SortDirection sortDirection)
        {
        }
    }

    public sealed class ItemView
    {
        public ItemView(int pageSize, int offset)
        {
            PageSize = pageSize;
            Offset = offset;
            OrderBy = new OrderByCollection();
        }

        public int PageSize { get; set; }

        public int Offset { get; set; }

        public OrderByCollection OrderBy { get; private set; }
    }

    public sealed class FindItemsResults<TItem> where TItem : Item
    {
        internal FindItemsResults(IList<TItem> items, bool moreAvailable)
        {
            Items = new Collection<TItem>(items);
            MoreAvailable = moreAvailable;
        }

        public Collection<TItem> Items { get; private set; }

        public bool MoreAvailable { get; private set; }
    }
}
