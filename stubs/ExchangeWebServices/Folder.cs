// Stand-in for the Exchange Web Services client library and the Exchange server: folders of the mailbox
// store (see ExchangeService.cs), and the ids of folders, items and conversations.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Folder
    {
        // Store paths of the well-known folders below the mailbox folder, in WellKnownFolderName order.
        private static readonly string[] WellKnownPaths = { "Top of Information Store", "Top of Information Store/Deleted Items",
            "Top of Information Store/Drafts", "Top of Information Store/Journal", "Top of Information Store/Junk Email",
            "Top of Information Store/Notes", "Top of Information Store/Outbox", "Top of Information Store/Tasks",
            "Archive", "Archive/Deleted Items" };

        private ExchangeService _service;

        private Folder(ExchangeService service, string id)
        {
            _service = service;
            Id = new FolderId(id);
            DisplayName = Path.GetFileName(id);
        }

        public FolderId Id { get; private set; }

        public string DisplayName { get; private set; }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            string id = service.Mailbox() + "/" + WellKnownPaths[(int)name];
            if (!Directory.Exists(service.FullPath(id)))
            {
                throw new ServiceResponseException(ServiceError.ErrorFolderNotFound, "The specified folder could not be found in the store.");
            }
            return new Folder(service, id);
        }

        /// <summary>
        /// The whole subtree below this folder (item folders left out), ordered by path.
        /// </summary>
        public FindFoldersResults FindFolders(FolderView view)
        {
            _service.Mailbox();
            string path = _service.FullPath(Id.UniqueId);
            List<Folder> all = Directory.GetDirectories(path, "*", SearchOption.AllDirectories)
                .Select(d => d.Substring(path.Length).Replace('\\', '/'))
                .Where(sub => !sub.Split('/').Any(p => p.EndsWith(".item", StringComparison.Ordinal)))
                .OrderBy(sub => sub, StringComparer.Ordinal).Select(sub => new Folder(_service, Id.UniqueId + sub)).ToList();
            bool more;
            return new FindFoldersResults(ExchangeService.Page(all, view.Offset, view.PageSize, out more), more);
        }
    }

    public enum WellKnownFolderName
    {
        MsgFolderRoot, DeletedItems, Drafts, Journal, JunkEmail, Notes, Outbox, Tasks, ArchiveMsgFolderRoot, ArchiveDeletedItems
    }

    public enum FolderTraversal
    {
        Deep
    }

    public sealed class FolderView
    {
        public FolderView(int pageSize, int offset)
        {
            PageSize = pageSize;
            Offset = offset;
        }

        public int PageSize { get; set; }

        public int Offset { get; set; }

        /// <summary>
        /// Not read by FindFolders, which always returns the whole subtree below the folder; with
        /// the library, Traversal defaults to Shallow, and then only the direct child folders come
        /// back.
        /// </summary>
        public FolderTraversal Traversal { get; set; }
    }

    public sealed class FindFoldersResults
    {
        internal FindFoldersResults(IList<Folder> folders, bool moreAvailable)
        {
            Folders = new Collection<Folder>(folders);
            MoreAvailable = moreAvailable;
        }

        public Collection<Folder> Folders { get; private set; }

        public bool MoreAvailable { get; private set; }
    }

    /// <summary>
    /// An id string; ids of one kind are equal when their strings are.
    /// </summary>
    public abstract class ServiceId
    {
        internal ServiceId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; private set; }

        public override bool Equals(object obj)
        {
            return null != obj && obj.GetType() == GetType() && ((ServiceId)obj).UniqueId == UniqueId;
        }

        public override int GetHashCode()
        {
            return null == UniqueId ? 0 : UniqueId.GetHashCode();
        }

        public override string ToString()
        {
            return UniqueId;
        }
    }

    public sealed class FolderId : ServiceId
    {
        internal FolderId(string uniqueId) : base(uniqueId)
        {
        }
    }

    public class ItemId : ServiceId
    {
        public ItemId(string uniqueId) : base(uniqueId)
        {
        }
    }

    public sealed class ConversationId : ServiceId
    {
        internal ConversationId(string uniqueId) : base(uniqueId)
        {
        }
    }
}
