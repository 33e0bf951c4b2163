using Microsoft.Exchange.WebServices.Data;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// Interface for determining if a FolderId should be skipped
    /// </summary>
    public interface IFolderIdsSkippable
    {
        /// <summary>
        /// Return true if the folder must be skipped, false otherwise.
        /// We might for example want to skip certain folders such as CleanModel Jobs or Junk Email folder.
        /// </summary>
        /// <param name="id">The actual folder id</param>
        /// <param name="isArchiveId">if it is true then id is in the archive mailbox otherwise it is in the primary mailbox</param>
        bool Skip(FolderId id, bool isArchiveId);
    }
}
