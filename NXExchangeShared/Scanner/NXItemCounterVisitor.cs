using System;
using NXExchangeShared.ExchangeService;
using SharedCS;
using SharedCS.Counters;

namespace NXExchangeShared.Scanner
{
    public class NXItemCounterVisitor : INXItemVisitor
    {
        /// <summary>
        /// Counts each item once into Unsupported, Unread or Read; attachments are counted only for
        /// read, supported items.
        /// </summary>
        public void Visit(INXItem nxItem, INXExchangeService service, IScanStateCountersBase counters, IScanStopPause scanStopPause, IContextInfo context)
        {
            try
            {
                // Calculate DB file size as part of the attachement counter section
                ulong attSize = ItemTypesHelper.AttachmentFileSize(nxItem.ExchangeItem);
                int attCount = nxItem.ExchangeItem.Attachments.Count;

                // Find FileSize of item (COM OBject in bytes)
                ulong itemSize = (ulong)nxItem.ExchangeItem.Size;

                // Non supported item
                if (!ItemTypesHelper.IsSupportedItemType(nxItem.ExchangeItem))
                {
                    counters.UpdateItemCounter(ItemCounterType.Type.Unsupported, itemSize, attCount, attSize);
                    return;
                }

                // Unread supported item
                if (!((Microsoft.Exchange.WebServices.Data.EmailMessage)nxItem.ExchangeItem).IsRead)
                {
                    counters.UpdateItemCounter(ItemCounterType.Type.Unread, itemSize, attCount, attSize);
                    return;
                }

                // Supported and read item
                counters.UpdateItemCounter(ItemCounterType.Type.Read, itemSize, attCount, attSize);

                // Get attachments of read item
                var attachments = nxItem.Attachments;
                foreach (var att in attachments)
                {
                    // Checked per attachment so a stop or pause request is handled mid-item; it
                    // may throw UserStoppedException.
                    scanStopPause.HandleStoppedOrPaused();
                    NXLogger.LogDebug(string.Format("Attachment found: {0}, size {1}", att.Name, att.OrigSize));
                    string canonicalFileExt = SupportedFileType.GetCanonicalExtension(att.Name);
                    SupportedFileType.Type fileType = SupportedFileType.FromExtension(canonicalFileExt);
                    bool RequiresProcessing = true;
                    // Every attachment is passed, even unsupported types; Update is given the type
                    // to sort them.
                    counters.Update(fileType, canonicalFileExt, (ulong)att.OrigSize, RequiresProcessing);
                }
            }
            catch (UserStoppedException)
            {
                NXLogger.LogInfo("Handling UserStoppedException");
                // only concern here -- this needs to get through to where UserStoppedException
                // is ultimately handled
                throw;
            }
            catch (Exception ex)
            {
                // Any problem at this point should be logged. The user will see a skipped
                // message for this file.
                NXLogger.LogException(ex, false, "Problem getting attachments for item", context.ToString());
            }
        }

        public AppType ApplicationType
        {
            get { return AppType.ScanApp; }
        }
    }
}
