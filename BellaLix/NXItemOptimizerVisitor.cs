using NXExchangeShared;
using NXExchangeShared.ExchangeService;
using NXExchangeShared.Scanner;
using SharedCS.FileTypes;
using SharedCS.Counters;
using SharedCS.Settings;
using System;
using SharedCS;
using Microsoft.Exchange.WebServices.Data;


namespace BellaLix
{
    public class NXItemOptimizerVisitor : INXItemVisitor
    {
        //Optimiser settings
        private ISettingsValuesImmutable _settings;
        private IFileTypesValuesImmutable _filetypes;

        public NXItemOptimizerVisitor()
        {
        }

        public void SetSettings(ISettingsValuesImmutable settings, IFileTypesValuesImmutable filetypes)
        {
            _settings = settings;
            _filetypes = filetypes;
        } 

        /// <summary>
        /// Items skipped here are still counted, as OtherSkipped for unsupported types and
        /// EmailSkipped for unread mail; only read, supported items reach the optimiser.
        /// </summary>
        public void Visit(INXItem nxItem, INXExchangeService service, IScanStateCountersBase counters, IScanStopPause scanStopPause, IContextInfo context)
        {
            try
            {
                if (nxItem.ExchangeItem == null)
                {
                    NXLogger.LogError("Null item found in call to Visit. Moving on to next item.");
                    return;
                }

                //count item for info use later in classification and item info for logging
                UInt64 attachmentSize = 0;
                int noAttachments = 0;
                // Size and attachment figures are gathered before the type check so skipped items
                // are counted with their real sizes.
                UInt64 itemSize = (UInt64)nxItem.ExchangeItem.Size;

                if (nxItem.ExchangeItem.HasAttachments)
                {
                    attachmentSize = ItemTypesHelper.AttachmentFileSize(nxItem.ExchangeItem);
                    noAttachments = nxItem.ExchangeItem.Attachments.Count;
                }

                //After item & attachment info collected, continue to decide what the item type is
                bool bSupportedItemType = ItemTypesHelper.IsSupportedItemType(nxItem.ExchangeItem);

                if (bSupportedItemType == false)
                {
                    counters.UpdateItemCounter(ItemCounterType.Type.OtherSkipped, itemSize, noAttachments, attachmentSize);
                    return;
                }

                // Supported item types are assumed to be EmailMessage here; any other type would
                // make this cast null.
                if ((nxItem.ExchangeItem as EmailMessage).IsRead == false)
                {
                    counters.UpdateItemCounter(ItemCounterType.Type.EmailSkipped, itemSize, noAttachments, attachmentSize);
                    return;
                }
             }
            catch (Exception e)
            {
                //If we get exceptions here we can't collect item data for the counters, so the item is not optimised
                NXLogger.LogException(e, false, "Problem getting attachments for item counters", context.ToString());
                return;
            }
            

            //optimise item here
            ExchangeOptimiser exchOptimiser = new ExchangeOptimiser();
            exchOptimiser.Optimize(nxItem, service, _settings, _filetypes, counters, scanStopPause, context);
            return;
        }

        public AppType ApplicationType { get { return AppType.OptimiserApp; } }
    }
}
