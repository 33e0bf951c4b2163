using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using NXActiveDirectory;
using NXExchangeShared.Scanner;
using SharedCS.Counters;

namespace NXExchangeShared.ExchangeService
{
    /// <summary>
    /// Represents a service for accessing an Exchange server
    /// </summary>
    public interface INXExchangeService
    {
        /// <summary>
        /// Returns if authentication credentials are authenticated
        /// </summary>
        /// <returns></returns>
        bool AuthenticateCredentials();

        /// <summary>
        /// Verify Impersonation for user accounts and determine which accounts do not have impersonation enabled.
        /// </summary>
        /// <param name="iUserAccountList">List of user accounts to use to test impersonation on Exchange server</param>
        /// <param name="strError">Detailed Error message for clarity e.g. Target account not discoverable on Exchange server '1astname.firstname - generic exception'</param>
        /// <param name="numMailboxesNoImpersonation">Number of mailboxes for which impersonation verification failed</param>
        /// <param name="unsupportedAccountList">List of unsupported accounts identified</param>
        void VerifyImpersonation(IUserAccountList iUserAccountList, out string strError, out int numMailboxesNoImpersonation, out List<IUserAccount> unsupportedAccountList);

        /// <summary>
        /// Gets FolderId objects to scan for a well known folder name.
        /// The logic is complex and refer to Exchange Scanner for explanation how the logic hangs together.
        /// Recurses subfolders.
        /// </summary>
        /// <param name="folderName">well known folder name e.g. Inbox</param>
        /// <param name="iFolderIdsSkippable">returns if a FolderId should be skipped i.e. not scanned</param>
        /// <param name="numFoldersThrewException">number of folders threw exception when attempted to retrieve in search</param>
        /// <param name="context">context info to be set in case of exception</param>
        /// <returns>
        /// A List of KeyValue Pairs with key:FolderId and value:folder name from folder.DisplayName that matched the well know name we are searching for.
        /// </returns>
        List<KeyValuePair<FolderId, string /* Folder Name */>> GetFolderIdsToScan(WellKnownFolderName folderName,
            IFolderIdsSkippable iFolderIdsSkippable,
            out int numFoldersThrewException,
            IContextInfo context);

        /// <summary>
        /// Gets the FolderId form the Well Known Folder Name.
        /// </summary>
        /// <param name="wkfn">A Well Known Folder Name</param>
        /// <returns>
        /// FolderId of the folder with Well Known Folder name
        /// </returns>
        FolderId GetIdOfWellKnownFolderName(WellKnownFolderName wkfn);

        /// <summary>
        /// Get/Set the Host URL as string e.g. https://host/EWS/Exchange.asmx
        /// </summary>
        string Host { get; set; }

        /// <summary>
        /// Sets ExchangeService properties to the given values.
        /// </summary>
        /// <param name="exchangeUrl">Host server URL e.g. https://host/EWS/Exchange.asmx</param>
        /// <param name="credentials">WebCredentials to use for authenticating ExchangeService</param>
        void SetProperties(string exchangeUrl, WebCredentials credentials);

        /// <summary>
        /// Sets ExchangeService to use Impersonation
        /// </summary>
        /// <param name="account">The target impersonation account</param>
        void SetImpersonation(IUserAccount account);

        /// <summary>
        /// Set the trace flags for the Exchange Service object.
        /// </summary>
        TraceFlags TraceFlags { set; }

        /// <summary>
        /// Trace enable setting on Exchange Service.
        /// </summary>
        bool TraceEnabled { set; }

        /// <summary>
        /// Get all the Item ids for a folder.
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="itemView"></param>
        /// <returns></returns>
        FindItemsResults<Item> FindItems(FolderId folderId, ItemView itemView);

        /// <summary>
        /// Returns a service item representing an email whose item id is given and with additional properties loaded into it.
        /// The additional properties are subject, to recipients, sent by, received by, date time created, date time sent, 
        /// date time received, has attachments and attachments property.
        /// Which item properties are loaded are as per the INXExchangeServiceProxy implementation passed in as parameter.
        /// </summary>
        /// <param name="serviceProxy"></param>
        /// <param name="itemId"></param>
        /// <param name="customPropertyDefs">The custom property definitions. Pass null if no custom properties.</param>
        /// <returns></returns>
        IServiceItem LoadItemPropertiesAndAttachmentsCollection(INXExchangeServiceProxy serviceProxy, ItemId itemId, params ExtendedPropertyDefinition[] customPropertyDefs);

        /// <summary>
        /// Loads in bulk the specified properties on a list of items.
        /// </summary>
        /// <param name="itemIds">ids of items to load</param>
        /// <param name="scanStopPause">provides facility to potentially pause scan</param>
        /// <param name="customPropertyDefs">The custom property definitions. Pass null if no custom properties.</param>        
        /// <returns>
        /// Response, one instance for each item loaded, providing the items and their corresponding load properties operation results.
        /// </returns>
        ServiceResponseCollection<GetItemResponse> LoadItems(IEnumerable<ItemId> itemIds,
                                                             IScanStopPause scanStopPause, 
                                                             ExtendedPropertyDefinition[] customPropertyDefs);

        /// <summary>
        /// Updates the given item to record that it was tagged during the scan. The context is
        /// filled in so that any failure can be logged with the item, folder and account involved.
        /// </summary>
        void ItemTaggingUpdateItem(Item item, IContextInfo context);

        /// <summary>
        /// Updates the given Item to remove its malware attachments but preserve its non-malware attachments.
        /// </summary>
        /// <param name="item">The Item whose attachments to update. 
        /// The Item must have had specified properties loaded such that code here can find out which of the Item's 
        /// attachments are malware attachments.
        /// </param>
        /// <param name="attchCountBeforeItemInMemoryUpdated">The Item's attachments count before updating item to exclude offending attachments.</param>
        /// <param name="customPropertyDefs">The custom property definitions. Pass null if no custom properties.</param>        
        /// <param name="context">The current exchange service path context info. Gets logged if exception occurs.</param>
        /// <returns>
        /// null if there are no updates required on the item.
        /// A new Item to replace the input item with where the new Item has the non-malware attachment.
        /// </returns>
        /// <remarks>
        /// Because if a regular(non-inline) attachment is removed languishes in recoverable items until Purged/Hard Deleted.
        /// See https://msdn.microsoft.com/en-us/library/office/dn440176(v=exchg.150).aspx
        /// we cannot preserve using existing item-preserving approach of creating a new item, attaching remaining attachties 
        /// and calling Update(...) on it because calling Update(...) would make the attachment to go to recovery items.
        /// Instead we resort to creating a new item.
        /// </remarks>
        Item CreateAttachmentsUpdateItem(Item item, 
                                         int attchCountBeforeItemInMemoryUpdated, 
                                         ExtendedPropertyDefinition[] customPropertyDefs,
                                         IContextInfo context);

        /// <summary>
        /// Removes the malware attachments from the given item by deleting them in place, keeping
        /// the non-malware ones. Like CreateAttachmentsUpdateItem, it needs the item to have its
        /// malware-identifying properties loaded, and it takes the attachment count from before the
        /// in-memory item was changed. Unlike that method it deletes rather than rebuilding a new
        /// item, so the removed attachments can end up in recoverable items until purged.
        /// </summary>
        Item DeleteAttachmentsUpdateItem(Item item, 
                                         int attchCountBeforeItemInMemoryUpdated, 
                                         ExtendedPropertyDefinition[] customPropertyDefs,
                                         IContextInfo context);
    }
}
