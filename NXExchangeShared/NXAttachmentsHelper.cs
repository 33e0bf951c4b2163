/*
 * Turns the attachments of one EWS item into a list of INXAttachment values, optionally narrowed
 * to the optimisable ones.
 */
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace NXExchangeShared
{
    public class NXAttachmentsHelper
    {
        public static List<Scanner.INXAttachment> GetFileAttachments(Item item, bool bFilterNonOptimisableFilesOut)
        {
            List<Scanner.INXAttachment> attachmentsList = new List<Scanner.INXAttachment>();

            // Only FileAttachment and ItemAttachment instances are kept, each tagged with the
            // matching NXAttachmentType; any other attachment kind is dropped, so an item without
            // such attachments yields an empty list.
            foreach (Microsoft.Exchange.WebServices.Data.Attachment att in item.Attachments)
            {
                Microsoft.Exchange.WebServices.Data.FileAttachment fileAtt = att as Microsoft.Exchange.WebServices.Data.FileAttachment;

                if (fileAtt != null)
                {
                    attachmentsList.Add(new NXExchangeShared.NXAttachment(fileAtt.Name, fileAtt.Size, fileAtt.LastModifiedTime, fileAtt.IsInline, NXExchangeShared.Scanner.NXAttachmentType.FileAttachment));
                }
                else
                {
                    Microsoft.Exchange.WebServices.Data.ItemAttachment itemAtt = att as Microsoft.Exchange.WebServices.Data.ItemAttachment;

                    if (itemAtt != null)
                    {
                        attachmentsList.Add(new NXExchangeShared.NXAttachment(itemAtt.Name, itemAtt.Size, itemAtt.LastModifiedTime, itemAtt.IsInline, NXExchangeShared.Scanner.NXAttachmentType.ItemAttachment));
                    }
                }
            }

            if (attachmentsList != null)
            {
                // When the flag is set the list is replaced by what
                // NXAttachmentsFilter.GetOptimizable returns for it; otherwise every file and item
                // attachment found is returned.
                if (bFilterNonOptimisableFilesOut)
                {
                    attachmentsList = NXAttachmentsFilter.GetOptimizable(attachmentsList);
                }

            }

            return attachmentsList;
        }
    }
}
