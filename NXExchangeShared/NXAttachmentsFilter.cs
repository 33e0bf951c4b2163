using NXExchangeShared.Scanner;
using System;
using System.Collections.Generic;


namespace NXExchangeShared
{
    /// <summary>
    /// NXAttachment filter
    /// </summary>
    public static class NXAttachmentsFilter
    {
        /// <summary>
        /// Get Optimizable Attachments, filter safe to optimize type attachment from file type.
        /// </summary>
        /// <param name="attachments"></param>
        /// <returns></returns>
        public static List<INXAttachment> GetOptimizable(List<INXAttachment> attachments)
        {
            // Returns a new list and leaves the input unchanged.
            List<INXAttachment> listAttachment = new List<INXAttachment>();
            // Every element is cast to NXAttachment, so any other INXAttachment implementation
            // throws InvalidCastException.
            foreach (NXAttachment attachment in attachments)
            {
                // Inline attachments and zero-size attachments are skipped, and only the
                // file attachments are kept.
                if (attachment.Type == NXAttachmentType.FileAttachment && !attachment.IsInline
                    && 0 < attachment.OrigSize)
                {
                    listAttachment.Add(attachment);
                }
            }

            return listAttachment;
        }
    }
}
