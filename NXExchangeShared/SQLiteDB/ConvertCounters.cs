/*
 * Turns in-memory scan results and settings into lists of row objects for the report database,
 * with one method per row type. Each method reads from the interface it is given, builds new row
 * objects and sets every row's Report to the report passed in, so all rows link to the same
 * report. It then returns the list without writing anything itself. The class keeps no state and
 * its methods share nothing, so they can be called in any order. Calling a method twice yields two
 * separate lists of new rows.
 */
using System.Collections.Generic;
using NXActiveDirectory;
using NXExchangeShared.Scanner;
using NXExchangeShared.Settings;

namespace NXExchangeShared.SQLiteDB
{
    /// <summary>
    /// Converters converts objects in the current NXPL system to object in 
    /// NXPLServerReportDB system
    /// </summary>
    public class ConvertCounters
    {
        /// <summary>
        /// converts the user accounts to List of Mailbox for NXPLReportDB
        /// </summary>
        /// <param name="iAccountList"></param>
        /// <param name="report"></param>
        /// <returns></returns>
        public List<Mailbox> convertAccountsToMailboxes(IUserAccountList iAccountList, Report report)
        {
            // Accounts are converted in the order AllAccounts returns them. Null entries are
            // skipped, so the result can be shorter than the account list, and an empty account
            // list gives an empty result.
            List<Mailbox> mbList = new List<Mailbox>();
            List<IUserAccount> accounts = iAccountList.AllAccounts();
            foreach (IUserAccount account in accounts)
            {
                if (null != account)
                {
                    Mailbox mb = new Mailbox();
                    mb.Report = report;
                    mb.Name = account.UserPrincipalName;
                    // Each listed status is written as a literal string spelled like its enum
                    // member, e.g. MailboxStatus.Completed becomes "Completed". Renaming an enum
                    // member therefore leaves the stored ID unchanged, but adding a status
                    // requires a new case here.
                    switch (account.EnumStatus)
                    {
                        case NXActiveDirectory.MailboxStatus.NotProcessed:
                            mb.MailboxStatusID = "NotProcessed";
                            break;
                        case NXActiveDirectory.MailboxStatus.PartialCancelled:
                            mb.MailboxStatusID = "PartialCancelled";
                            break;
                        case NXActiveDirectory.MailboxStatus.Completed:
                            mb.MailboxStatusID = "Completed";
                            break;
                        case NXActiveDirectory.MailboxStatus.ErrorUnsupportedExchangeLocation:
                            mb.MailboxStatusID = "ErrorUnsupportedExchangeLocation";
                            break;
                        case NXActiveDirectory.MailboxStatus.ErrorNoImpersonationRights:
                            mb.MailboxStatusID = "ErrorNoImpersonationRights";
                            break;
                        case NXActiveDirectory.MailboxStatus.ErrorDoesNotExist:
                            mb.MailboxStatusID = "ErrorDoesNotExist";
                            break;
                        case NXActiveDirectory.MailboxStatus.ErrorOther:
                            mb.MailboxStatusID = "ErrorOther";
                            break;
                        case NXActiveDirectory.MailboxStatus.PartialOther:
                            mb.MailboxStatusID = "PartialOther";
                            break;
                        // Any status not listed above, including members added to the enum later,
                        // is stored as "Unknown" rather than causing a failure.
                        default:
                            mb.MailboxStatusID = "Unknown";
                            break;
                    }
                    mbList.Add(mb);
                }
            }

            return mbList;
        }

        /// <summary>
        /// converts a summary NXCounters object to List of Totals in NXPLReportDB
        /// </summary>
        /// <param name="iCounters"></param>
        /// <param name="report"></param>
        /// <returns></returns>
        public List<Totals> convertCountersToTotals(SharedCS.Counters.IScanStateCountersBase iCounters, Report report)
        {
            // Always produces exactly seven rows in a fixed order: pdf, powerpoint, word, excel,
            // jpeg, tiff, then zip.
            List<Totals> totals = new List<Totals>();
            // This dictionary supplies sizes and counts for file types left out of the scan's
            // selection. It must hold every key used below (PDF, PowerPoint, Word, Excel, JPEG,
            // TIFF, ZIP), because the dictionary indexer throws for a missing key.
            IDictionary<string, SharedCS.Counters.ITypeCounter> notSelectedTypes = iCounters.NotSelectedTypes;

            Totals pdf = new Totals();
            pdf.Report = report;
            // The stored type IDs are lower case, while the dictionary keys use upper or mixed
            // case, so one cannot stand in for the other.
            pdf.FileTypeID = "pdf";
            // Before size counts selected and unselected files together, e.g. 1000 bytes of
            // selected PDFs plus 500 unselected gives 1500. The addition happens in the counters'
            // own type, and only the result is cast to long.
            pdf.BeforSize = (long)(iCounters.PDFCount.TotalFileSize + notSelectedTypes["PDF"].TotalFileSize);
            // After size subtracts only the selected counter's Reclaimed value, e.g. with 300
            // bytes reclaimed, 1500 - 300 gives 1200; unselected files contribute their full size.
            pdf.AfterSize = (long)(iCounters.PDFCount.TotalFileSize + notSelectedTypes["PDF"].TotalFileSize - iCounters.PDFCount.Reclaimed);
            // Count adds the selected and unselected file counts, e.g. 4 + 2 gives 6.
            pdf.Count = iCounters.PDFCount.TotalFileCount + notSelectedTypes["PDF"].TotalFileCount;
            totals.Add(pdf);

            // Every block from here on repeats the PDF pattern for another type. A new type needs
            // its own block with a matching dictionary key, counter property and lower-case ID.
            Totals pp = new Totals();
            pp.Report = report;
            pp.FileTypeID = "powerpoint";
            pp.BeforSize = (long)(iCounters.PowerPointCount.TotalFileSize + notSelectedTypes["PowerPoint"].TotalFileSize);
            pp.AfterSize = (long)(iCounters.PowerPointCount.TotalFileSize + notSelectedTypes["PowerPoint"].TotalFileSize - iCounters.PowerPointCount.Reclaimed);
            pp.Count = iCounters.PowerPointCount.TotalFileCount + notSelectedTypes["PowerPoint"].TotalFileCount;
            totals.Add(pp);

            Totals word = new Totals();
            word.Report = report;
            word.FileTypeID = "word";
            word.BeforSize = (long)(iCounters.WordCount.TotalFileSize + notSelectedTypes["Word"].TotalFileSize);
            word.AfterSize = (long)(iCounters.WordCount.TotalFileSize + notSelectedTypes["Word"].TotalFileSize - iCounters.WordCount.Reclaimed);
            word.Count = iCounters.WordCount.TotalFileCount + notSelectedTypes["Word"].TotalFileCount;
            totals.Add(word);

            Totals excel = new Totals();
            excel.Report = report;
            excel.FileTypeID = "excel";
            excel.BeforSize = (long)(iCounters.ExcelCount.TotalFileSize + notSelectedTypes["Excel"].TotalFileSize);
            excel.AfterSize = (long)(iCounters.ExcelCount.TotalFileSize + notSelectedTypes["Excel"].TotalFileSize - iCounters.ExcelCount.Reclaimed);
            excel.Count = iCounters.ExcelCount.TotalFileCount + notSelectedTypes["Excel"].TotalFileCount;
            totals.Add(excel);

            Totals jpeg = new Totals();
            jpeg.Report = report;
            jpeg.FileTypeID = "jpeg";
            jpeg.BeforSize = (long)(iCounters.JPEGCount.TotalFileSize + notSelectedTypes["JPEG"].TotalFileSize);
            jpeg.AfterSize = (long)(iCounters.JPEGCount.TotalFileSize + notSelectedTypes["JPEG"].TotalFileSize - iCounters.JPEGCount.Reclaimed);
            jpeg.Count = iCounters.JPEGCount.TotalFileCount + notSelectedTypes["JPEG"].TotalFileCount;
            totals.Add(jpeg);

            Totals tiff = new Totals();
            tiff.Report = report;
            tiff.FileTypeID = "tiff";
            tiff.BeforSize = (long)(iCounters.TIFFCount.TotalFileSize + notSelectedTypes["TIFF"].TotalFileSize);
            tiff.AfterSize = (long)(iCounters.TIFFCount.TotalFileSize + notSelectedTypes["TIFF"].TotalFileSize - iCounters.TIFFCount.Reclaimed);
            tiff.Count = iCounters.TIFFCount.TotalFileCount + notSelectedTypes["TIFF"].TotalFileCount;
            totals.Add(tiff);

            Totals zip = new Totals();
            zip.Report = report;
            zip.FileTypeID = "zip";
            // The key here is "ZIP" while the counter property is ZipCount, so keys cannot be
            // derived from property names.
            zip.BeforSize = (long)(iCounters.ZipCount.TotalFileSize + notSelectedTypes["ZIP"].TotalFileSize);
            zip.AfterSize = (long)(iCounters.ZipCount.TotalFileSize + notSelectedTypes["ZIP"].TotalFileSize - iCounters.ZipCount.Reclaimed);
            zip.Count = iCounters.ZipCount.TotalFileCount + notSelectedTypes["ZIP"].TotalFileCount;
            totals.Add(zip);

            return totals;
        }

        /// <summary>
        /// Converts a summary NXCounters object to a List of Unsupported in NXPLReportDB
        /// </summary>
        /// <param name="iCounters"></param>
        /// <param name="report"></param>
        /// <returns></returns>
        public List<Unsupported> convertCountersToUnsupported(SharedCS.Counters.IScanStateCountersBase iCounters, Report report)
        {
            // Creates one row per entry of UnOptimizableTypes, in enumeration order. An empty
            // sequence gives an empty list.
            List<Unsupported> unsuppList = new List<Unsupported>();
            IEnumerable<SharedCS.Counters.ITypeCounter> counters = iCounters.UnOptimizableTypes;
            foreach (SharedCS.Counters.ITypeCounter counter in counters)
            {
                Unsupported unsupp = new Unsupported();
                unsupp.Report = report;
                // The counter's type name is what gets stored as the row's extension.
                unsupp.Extension = counter.TypeName;
                unsupp.Size = (long)counter.TotalFileSize;
                unsupp.Count = counter.TotalFileCount;
                unsuppList.Add(unsupp);
            }

            return unsuppList;
        }

        /// <summary>
        /// Creates one SkippedFileError row per entry of SkippedErrorTypes. An empty dictionary
        /// gives an empty list, and the order follows the dictionary's enumeration.
        /// </summary>
        public List<SkippedFileError> convertCountersToSkippedFileError(SharedCS.Counters.IScanStateCountersBase iCounters, Report report)
        {
            List<SkippedFileError> skippedFileErrorList = new List<SkippedFileError>();
            IDictionary<string, SharedCS.Counters.ITypeCounter> counters = iCounters.SkippedErrorTypes;
            foreach (KeyValuePair<string, SharedCS.Counters.ITypeCounter> counter in counters)
            {
                SkippedFileError skippedFileError = new SkippedFileError();
                skippedFileError.Report = report;
                // The stored ID comes from the counter's TypeName, not the dictionary key, so the
                // key itself never reaches the row.
                skippedFileError.ErrorTypeID = counter.Value.TypeName;
                skippedFileError.Size = (long)counter.Value.TotalFileSize;
                skippedFileError.Count = counter.Value.TotalFileCount;
                skippedFileErrorList.Add(skippedFileError);
            }

            return skippedFileErrorList;
        }

        /// <summary>
        /// Convert pdfOptions, MSOptions, JPEGOptions to List of Settings
        /// </summary>
        /// <param name="iSettings"></param>
        /// <param name="report"></param>
        /// <returns></returns>
        public List<Settings> ConvertSettings(SharedCS.Settings.ISettingsValuesImmutable iSettings, Report report)
        {
            // Always returns a list holding a single row built from every setting below.
            List<Settings> settingsList = new List<Settings>();
            Settings sobj = new Settings();
            sobj.Report = report;

            // Hidden Content portion
            sobj.HidContJPEGRemoveEXIF = iSettings.HidContJPEGRemoveEXIF == true ? 1 : 0;
            // Boolean settings are stored as integers: true becomes 1 and anything else becomes 0.
            sobj.HidContMSODiscardCropped = iSettings.HidContMSODiscardCropped == true ? 1 : 0;
            sobj.HidContMSOFlattenEmbedded = iSettings.HidContMSOFlattenEmbedded == true ? 1 : 0;
            // Non-boolean values such as HidContOlderThan and the quality and size settings below
            // are copied as they are, with no range check.
            sobj.HidContOlderThan = iSettings.HidContOlderThan;
            sobj.HidContPDFDeletePrivateData = iSettings.HidContPDFDeletePrivateData == true ? 1 : 0;
            sobj.HidContRemoveHidCont = iSettings.HidContRemoveHidCont == true ? 1 : 0;

            // Image Optimisation portion
            sobj.ImgOptJPEGJPEGQuality = iSettings.ImgOptJPEGJPEGQuality;
            sobj.ImgOptMSOJPEGQuality = iSettings.ImgOptMSOJPEGQuality;
            sobj.ImgOptMSOResize = iSettings.ImgOptMSOResize == true ? 1 : 0;
            sobj.ImgOptMSOSize = iSettings.ImgOptMSOSize;
            sobj.ImgOptPDFJPEGQuality = iSettings.ImgOptPDFJPEGQuality;
            sobj.ImgOptPDFResize = iSettings.ImgOptPDFResize == true ? 1 : 0;
            sobj.ImgOptPDFSize = iSettings.ImgOptPDFSize;
            // If this value was filled in by SettingsHelper.CopyAppConfigPropertiesToDB, it has
            // already been raised to zero or more.
            sobj.JPEGMinPixelSize = iSettings.JPEGMinPixelSize;

            settingsList.Add(sobj);

            return settingsList;
        }

        /// <summary>
        /// Convert the file types settings to List of FTSettings
        /// </summary>
        /// <param name="iFileTypesSettings"></param>
        /// <param name="report"></param>
        /// <returns></returns>
        public List<FTSettings> convertFileTypesSettings(SharedCS.FileTypes.IFileTypesValuesImmutable iFileTypesSettings, Report report)
        {
            // Like ConvertSettings, this returns a single row. The two booleans become 1 or 0, and
            // ImgOptOlderThan is copied unchanged.
            List<FTSettings> settingsList = new List<FTSettings>();
            FTSettings sobj = new FTSettings();
            sobj.Report = report;
            sobj.IncludeReadOnlyFiles = iFileTypesSettings.IncludeReadOnlyFiles == true ? 1 : 0;
            sobj.IncludeFilesInZip = iFileTypesSettings.IncludeFilesInZip == true ? 1 : 0;
            sobj.ImgOptOlderThan = iFileTypesSettings.ImgOptOlderThan;

            settingsList.Add(sobj);

            return settingsList;
        }

        public List<SelectedExts> ConvertSelectedExts(SharedCS.FileTypes.IFileTypesValuesImmutable iFileTypesSettings, Report report)
        {
            List<SelectedExts> selectedexts = new List<SelectedExts>();
            // Creates one row per selected extension, in the order SelectedFileExtensions yields
            // them. Duplicates are kept as separate rows, and no selection gives an empty list.
            foreach (var e in iFileTypesSettings.SelectedFileExtensions)
            {
                SelectedExts selExt = new SelectedExts();
                selExt.Report = report;
                selExt.Extension = e._extension;
                selectedexts.Add(selExt);
            }

            return selectedexts;
        }

        /// <summary>
        /// Creates one row per entry of ItemCounterTypes, recording the item count and size
        /// alongside the attachment count and size for that item type.
        /// </summary>
        public List<ItemCounter> convertCountersToItemCounters(SharedCS.Counters.IScanStateCountersBase iCounters, Report report)
        {
            List<ItemCounter> itemCounterList = new List<ItemCounter>();
            IDictionary<string, SharedCS.Counters.ITypeItemCounter> itemCounters = iCounters.ItemCounterTypes;
            foreach (KeyValuePair<string, SharedCS.Counters.ITypeItemCounter> itemCounter in itemCounters)
            {
                ItemCounter itemCntr = new ItemCounter();
                itemCntr.Report = report;
                // As with skipped errors, the type ID comes from TypeName rather than from the
                // dictionary key.
                itemCntr.ItemCounterTypeID = itemCounter.Value.TypeName;
                itemCntr.ItemCount = itemCounter.Value.Count;
                // Both the item size and the attachment size are cast to long before being stored.
                itemCntr.ItemSize = (long)itemCounter.Value.Size;
                itemCntr.AttachmentCount = itemCounter.Value.AttachmentCount;
                itemCntr.AttachmentSize = (long)itemCounter.Value.AttachmentSize;
                itemCounterList.Add(itemCntr);
            }

            return itemCounterList;
        }
    }
}
