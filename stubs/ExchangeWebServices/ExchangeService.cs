// Stand-in for the Exchange Web Services client library (Microsoft.Exchange.WebServices) and the Exchange
// server it talks to. The "server" is a mailbox store of plain files in the folder that Url (a file:// URL)
// points at:
//   account.txt                  the service account: user on the first line, password on the second
//   <smtp address>/              one folder per mailbox
//     Top of Information Store/  the message-folder root; its well-known folders are "Deleted Items", "Drafts",
//                                "Journal", "Junk Email", "Notes", "Outbox" and "Tasks"
//     Archive/                   the archive root, only if the mailbox has one ("Archive/Deleted Items")
//     .../<name>.item/           an item: item.txt (see Item.cs) and its attachment files
// Ids are paths relative to the store folder. Every answer is read from the files; Item.Update writes back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace Microsoft.Exchange.WebServices.Data
{
    public class ExchangeService
    {
        public ExchangeService()
        {
        }

        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
        }

        public Uri Url { get; set; }

        public WebCredentials Credentials { get; set; }

        public bool UseDefaultCredentials { get; set; }

        public ITraceListener TraceListener { get; set; }

        public bool TraceEnabled { get; set; }

        public TraceFlags TraceFlags { get; set; }

        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view)
        {
            string mailbox = Mailbox();
            string id = parentFolderId.UniqueId;
            if (!InMailbox(mailbox, id) || !Directory.Exists(FullPath(id)))
            {
                throw new ServiceResponseException(ServiceError.ErrorFolderNotFound, "The specified folder could not be found in the store.");
            }
            List<Item> items = Directory.GetDirectories(FullPath(id), "*.item")
                .Select(d => Item.Load(this, mailbox, id + "/" + Path.GetFileName(d))).Where(i => i != null)
                .OrderBy(i => i.LastModifiedTime).ThenBy(i => i.Id.UniqueId, StringComparer.Ordinal).ToList();
            bool more;
            return new FindItemsResults<Item>(Page(items, view.Offset, view.PageSize, out more), more);
        }

        public ServiceResponseCollection<GetItemResponse> BindToItems(IEnumerable<ItemId> itemIds, PropertySet propertySet)
        {
            string mailbox = Mailbox();
            ServiceResponseCollection<GetItemResponse> responses = new ServiceResponseCollection<GetItemResponse>();
            foreach (ItemId itemId in itemIds)
            {
                Item item = Item.Load(this, mailbox, itemId.UniqueId);
                responses.Add(null != item ? new GetItemResponse(item) : new GetItemResponse(ServiceError.ErrorItemNotFound, ItemNotFound));
            }
            return responses;
        }

        public AlternateId ConvertId(AlternateId id, IdFormat destinationFormat)
        {
            Authenticate();
            if (!Directory.Exists(FullPath(id.UniqueId)))
            {
                throw new ServiceResponseException(ServiceError.ErrorItemNotFound, ItemNotFound);
            }
            return id;
        }

        internal const string ItemNotFound = "The specified object was not found in the store.";

        internal string FullPath(string id)
        {
            return Path.Combine(Url.LocalPath, id);
        }

        internal static bool InMailbox(string mailbox, string id)
        {
            return id.StartsWith(mailbox + "/", StringComparison.Ordinal);
        }

        /// <summary>
        /// Checks the credentials and returns the folder name of the impersonated mailbox.
        /// </summary>
        internal string Mailbox()
        {
            Authenticate();
            string smtp = null != ImpersonatedUserId ? ImpersonatedUserId.Id : Credentials.User;
            string mailbox = Directory.GetDirectories(Url.LocalPath).Select(Path.GetFileName)
                .FirstOrDefault(n => string.Equals(n, smtp, StringComparison.OrdinalIgnoreCase));
            if (null == mailbox)
            {
                throw new ServiceResponseException(ServiceError.ErrorNonExistentMailbox, "The SMTP address has no mailbox associated with it.");
            }
            return mailbox;
        }

        private void Authenticate()
        {
            if (null == Url || !Url.IsFile || !Directory.Exists(Url.LocalPath))
            {
                throw RequestFailed("Unable to connect to the remote server", WebExceptionStatus.ConnectFailure, 0);
            }
            string accountFile = FullPath("account.txt");
            string[] account = File.Exists(accountFile) ? File.ReadAllLines(accountFile) : new string[0];
            WebCredentials c = Credentials;
            if (null == c || account.Length < 2 || account[1] != c.Password ||
                !new[] { c.User, c.User + "@" + c.Domain, c.Domain + "\\" + c.User }.Contains(account[0].Trim(), StringComparer.OrdinalIgnoreCase))
            {
                throw RequestFailed(null, WebExceptionStatus.ProtocolError, HttpStatusCode.Unauthorized);
            }
        }

        /// <summary>
        /// A failed request: WebException with the status and, for ProtocolError, an HTTP response with the code.
        /// </summary>
        internal ServiceRequestException RequestFailed(string message, WebExceptionStatus status, HttpStatusCode code)
        {
            HttpWebResponse response = null;
            if (WebExceptionStatus.ProtocolError == status)
            {
                // HttpWebResponse has no public constructor that sets a status; Mono's internal one does.
                ConstructorInfo ctor = typeof(HttpWebResponse).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new[] { typeof(Uri), typeof(string), typeof(HttpStatusCode), typeof(WebHeaderCollection) }, null);
                response = (HttpWebResponse)ctor.Invoke(new object[] { Url, "POST", code, new WebHeaderCollection() });
                message = string.Format("The remote server returned an error: ({0}) {1}.", (int)code, code);
            }
            return new ServiceRequestException("The request failed. " + message, new WebException(message, null, status, response));
        }

        /// <summary>
        /// The scripted failure of an item's "Fail:" line: an HTTP status code, Timeout, or a ServiceError name.
        /// </summary>
        internal Exception Failure(string fail)
        {
            int code;
            if (int.TryParse(fail, out code))
            {
                return RequestFailed(null, WebExceptionStatus.ProtocolError, (HttpStatusCode)code);
            }
            if ("Timeout" == fail)
            {
                return RequestFailed("The operation has timed out.", WebExceptionStatus.Timeout, 0);
            }
            return new ServiceResponseException((ServiceError)Enum.Parse(typeof(ServiceError), fail), "Scripted failure " + fail + ".");
        }

        internal static List<T> Page<T>(List<T> all, int offset, int pageSize, out bool moreAvailable)
        {
            List<T> page = all.Skip(offset).Take(pageSize).ToList();
            moreAvailable = 0 < page.Count && offset + page.Count < all.Count;
            return page;
        }
    }
}
