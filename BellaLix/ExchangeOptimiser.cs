/*
 * Optimises the file attachments of one Exchange item and writes the results back. Optimize is the
 * entry point. It skips items that are too young or already tagged, then ProcessAttachments sorts
 * each attachment into one of four lists: unsupported, not selected, success or failure.
 * OptimizeAttachment downloads an attachment to a temp file, runs the optimiser library on it and,
 * on success, adds the output as a new attachment and queues the original for removal. Optimize
 * then checks the counts, applies the swap through AttachmentsUpdater, tags the item with an NXOpt
 * extended property and updates the scan counters. Each Optimize call sets the shared
 * _scanStopPause field, which CancelCallback and OptimizeAttachment read later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valmeria.NXPowerLite;
using SharedCS;
using SharedCS.FileTypes;
using SharedCS.Settings;
using SharedCS.Counters;
using static SharedCS.Counters.ErrorCodes;
using NXExchangeShared;
using NXExchangeShared.ExchangeService;
using NXExchangeShared.Scanner;
using Microsoft.Exchange.WebServices.Data;
using System.IO;
using System.Reflection;

namespace BellaLix
{
    public class ExchangeOptimiser
    {
        /// <summary>
        /// Logs, at debug level, every public instance property of each FileAttachment and skips
        /// other attachment kinds. Unlike DumpPropertiesForType there is no try around the getter,
        /// so a property that throws ends the whole dump.
        /// </summary>
        private void DumpAttachmentProperties(AttachmentCollection originalAttachments)
        {
            foreach (Attachment attach in originalAttachments)
            {
                FileAttachment file = attach as FileAttachment;
                if (file != null)
                {
                    Type type = file.GetType();
                    PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    foreach (PropertyInfo prop in properties)
                    {
                        string name = prop.Name;
                        object value = prop.GetValue(file, null);
                        if (value == null)
                        {
                            NXLogger.LogDebug(string.Format("Attachment-Name: {0}, Prop-Name: {1}, Value: null", file.Name, name));
                        }
                        else
                        {
                            NXLogger.LogDebug(string.Format("Attachment-Name: {0}, Prop-Name: {1}, Value: {2}", file.Name, name, value.ToString()));
                        }
                    }
                    // An empty debug line separates one attachment's block of properties from the
                    // next.
                    NXLogger.LogDebug("");
                }
            }
        }

        /// <summary>
        /// Logs, at debug level, the name and value of each public instance property of the item's
        /// runtime type, such as EmailMessage rather than Item.
        /// </summary>
        private void DumpPropertiesForType(Item item)
        {
            if (item == null)
                return;
            Type type = item.GetType();
            if (type == null)
                return;

            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            for (int index = 0; index < properties.Length; index++)
            {
                // Each property is read inside its own try, so a getter that throws is skipped
                // silently and the remaining properties are still logged.
                try
                {
                    PropertyInfo prop = properties[index];
                    string name = prop.Name;
                    object value = prop.GetValue(item, null);
                    if (value == null)
                    {
                        NXLogger.LogDebug(string.Format("Prop-Name: {0}, Value: null", name));
                    }
                    else
                    {
                        NXLogger.LogDebug(string.Format("Prop-Name: {0}, Value: {1}", name, value.ToString()));
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Feeds every entry of the four result lists into the per-extension counters. It then
        /// records the item once as ItemOptimized, using the sizes captured before any attachment
        /// changed. Optimize calls it only at the end of the normal path, so skipped or failed
        /// items never reach it.
        /// </summary>
        private void UpdateCounters(List<OptSuccessData> optSuccessList, List<OptFailureData> optFailureList, List<OptUnsupportedData> optUnsupportedList, List<OptNotSelectedData> optNotSelectedDataList, CandidateData candidateData, IScanStateCountersBase counters)
        {
            foreach (OptUnsupportedData optData in optUnsupportedList)
            {
                counters.OptUnsupportedUpdate(optData.Ext, optData.OriginalFileSize);
            }

            foreach (OptSuccessData optData in optSuccessList)
            {
                counters.OptSuccessUpdate(optData.FileType, optData.Ext, optData.OriginalFileSize, optData.OptimizedFileSize);
            }

            foreach (OptFailureData optData in optFailureList)
            {
                counters.OptFailureUpdate(optData.FileType, optData.Ext, optData.OriginalFileSize, optData.ErrorCode);
            }

            foreach (OptNotSelectedData optData in optNotSelectedDataList)
            {
                counters.OptNotSelectedUpdate(optData.FileType, optData.Ext, optData.OriginalFileSize);
            }

            // The item counts as optimised whatever the lists contain, even when every attachment
            // was unsupported or failed.
            counters.UpdateItemCounter(ItemCounterType.Type.ItemOptimized, candidateData.ItemSize, candidateData.AttachmentCount, candidateData.AttachmentSize);
        }

        /// <summary>
        /// Carries no message or inner exception, because AddAttachment logs the cause before
        /// throwing it. ProcessAttachments catches it and moves on to the next attachment.
        /// </summary>
        public class AddFileAttachmentException : Exception
        {
            public AddFileAttachmentException() : base() { }
        }

        /// <summary>
        /// Adds the optimised temp file to boundItem's attachment collection and copies the
        /// original's content id, location, type, inline flag, contact-photo flag and name, so
        /// inline references still resolve. The change stays in the local collection until the item
        /// is updated later. Any failure is logged and turned into AddFileAttachmentException.
        /// </summary>
        public void AddAttachment(Microsoft.Exchange.WebServices.Data.Attachment attach, List<Attachment> listAttachToRemove, string tempFilename, Item boundItem, IContextInfo context)
        {
            try
            {
                FileAttachment file = attach as FileAttachment;
                FileAttachment newFile = boundItem.Attachments.AddFileAttachment(tempFilename);
                newFile.ContentId = file.ContentId;
                newFile.ContentLocation = file.ContentLocation;
                newFile.ContentType = file.ContentType;
                newFile.IsContactPhoto = file.IsContactPhoto;
                newFile.IsInline = file.IsInline;
                newFile.Name = file.Name;
                // The original is queued for removal only after its replacement was added and
                // every property was copied. If a copy step throws, the new attachment stays but
                // the original is not queued. CheckAddingAndRemovingAttachmentCountsAgree then
                // detects this mismatch.
                listAttachToRemove.Add(attach);
            }
            catch (Exception ex)
            {
                NXLogger.LogException(ex, false, "Failure to add file attachment.", context.ToString());

                throw new AddFileAttachmentException();
            }
        }

        /// <summary>
        /// Returns true only when the optimiser reports NX_SUCCESS. orgFileSize is the size of the
        /// downloaded file on disk, not attach.Size. errorCode stays NoError on success and holds
        /// the converted status on failure. Download errors, pause handling and
        /// AddFileAttachmentException propagate to the caller.
        /// </summary>
        public bool OptimizeAttachment(TempFileManager tempFileManager, Microsoft.Exchange.WebServices.Data.Attachment attach, Item boundItem, ISettingsValuesImmutable settings, IFileTypesValuesImmutable filetypes, DateTime startTime, IContextInfo context, ref List<Attachment> listAttachToRemove, out string filename, out UInt64 orgFileSize, out UInt64 optFileSize, out ErrorCode errorCode)
        {
            NXStatus status = NXStatus.NX_SUCCESS;

            FileAttachment file = attach as FileAttachment;
            filename = file.Name;

            string extension = SupportedFileType.GetCanonicalExtension(attach.Name);
            SupportedFileType.Type supportedFileType = SupportedFileType.FromExtension(extension);

            bool isZip = SupportedFileType.Type.ZIP == supportedFileType;

            string tempInFilename = null;
            // ZIP archives are downloaded to a different temp path, supplied by
            // GetZipInFileTempPath, than other supported types.
            if (isZip)
            {
                tempInFilename = tempFileManager.GetZipInFileTempPath();
            }
            else
            {
                tempInFilename = tempFileManager.GetInFileTempPath();
            }

            string tempOutFilename = tempFileManager.GetOutFileTempPath();
            try
            {
                file.Load(tempInFilename);
            }
            catch (ServiceRequestException ex)
            {
                // Authorisation failures are raised as such; any other failure is rethrown, so a
                // download that did not complete is never optimised.
                AuthorisationUtils.ThrowIfNotAuthorised(ex);
                throw;
            }
            // Sizes are read only after Load has completed, so they describe the bytes actually
            // fetched from the server.
            orgFileSize = (ulong)(new System.IO.FileInfo(tempInFilename).Length);
            optFileSize = 0;
            errorCode = ErrorCode.NoError;

            //Optimizer objects.
            using (new OptimizerLibrary(3, 0))
            {
                // Every optimiser option is set from the settings for each attachment, so a change
                // in settings takes effect on the next attachment.
                using (Optimizer optimizer = new Optimizer())
                {
                    DateTime itemDateTime = ExchangeOptimiserHelper.GetItemDateTime(boundItem);
                    // removeHiddenContent is true only when the item is old enough for
                    // hidden-content removal and the user has not disabled it. It gates cropping,
                    // flattening of embedded content, EXIF removal and PDF private-data removal
                    // below.
                    bool removeHiddenContent = ExchangeOptimiserHelper.HiddenContentStatus.ItemIsOldEnoughForRemovalOfHiddenContent == ExchangeOptimiserHelper.ApplyHiddenContentOptions(itemDateTime, settings, startTime);

                    optimizer.AllowCroppingOffice = removeHiddenContent && settings.HidContMSODiscardCropped;
                    optimizer.AllowResizingOffice = settings.ImgOptMSOResize;
                    optimizer.AllowRemoveHiddenContentOffice = removeHiddenContent && settings.HidContMSOFlattenEmbedded;

                    optimizer.AllowJPEGConversionOffice = true;
                    optimizer.JPEGQualityOffice = settings.ImgOptMSOJPEGQuality;

                    optimizer.TargetScreenHeightPowerPoint = ImageDimensions.GetImageHeightFromIndex(settings.ImgOptMSOSize);
                    optimizer.TargetScreenWidthPowerPoint = ImageDimensions.GetImageWidthFromIndex(settings.ImgOptMSOSize);
                    // Integer division of the larger PowerPoint target dimension by 8. For
                    // example, a 1024 by 768 target gives 1024 / 8 = 128 dots per inch.
                    optimizer.DotsPerInchOffice = Math.Max(optimizer.TargetScreenWidthPowerPoint, optimizer.TargetScreenHeightPowerPoint) / 8;

                    optimizer.JPEGQualityJPEG = settings.ImgOptJPEGJPEGQuality;
                    optimizer.MinPixelSizeJPEG = settings.JPEGMinPixelSize;
                    // JPEG attachments are never resized. MinPixelSizeJPEG and the quality setting
                    // still apply.
                    optimizer.AllowResizingJPEG = false;
                    optimizer.AllowRemoveMetadataJPEG = removeHiddenContent && settings.HidContJPEGRemoveEXIF;

                    optimizer.AllowResizingPDF = settings.ImgOptPDFResize;
                    optimizer.AllowJPEGConversionPDF = true;
                    optimizer.AllowRemoveHiddenContentPDF = removeHiddenContent && settings.HidContPDFDeletePrivateData;
                    // The PDF resolution comes from ImgOptPDFSize in the same way. For example, a
                    // 1920 by 1080 target gives 1920 / 8 = 240.
                    optimizer.DotsPerInchPDF = Math.Max(ImageDimensions.GetImageWidthFromIndex(settings.ImgOptPDFSize), ImageDimensions.GetImageHeightFromIndex(settings.ImgOptPDFSize)) / 8;
                    optimizer.JPEGQualityPDF = settings.ImgOptPDFJPEGQuality;
                    optimizer.MSOfficeOnly = false;
                    optimizer.AllowASCIIToBinaryPDF = false;
                    // By default the filter is empty. It is replaced only when archive contents
                    // are to be optimised too.
                    optimizer.ArchiveEntryExtensionFilter = string.Empty;

                    // The extensions to include in archives (ZIP)
                    if (filetypes.IncludeFilesInZip)
                    {
                        // Limits the entries optimised inside an archive to the same extensions
                        // the user selected for plain attachments.
                        string filter = ExtensionTypeHelper.ExtensionsToFilterString(filetypes.SelectedFileExtensions);
                        optimizer.ArchiveEntryExtensionFilter = filter;
                    }

                    // While running, the optimiser polls CancelCallback, so pausing the scan makes
                    // it return NX_USER_CANCELLED.
                    status = optimizer.OptimizeEx(tempInFilename, tempOutFilename, ProgressCallback, CancelCallback);

                    // success
                    if (NXStatus.NX_SUCCESS == status)
                    {
                        // The replacement is added whenever the optimiser succeeds. No size
                        // comparison between input and output is made here.
                        optFileSize = (UInt64)(new System.IO.FileInfo(tempOutFilename).Length);

                        NXLogger.LogInfo(string.Format("Optimize Success. Attachment Name: {0}, Attachment Size: {1}, tempInFile Size; {2}, tempOutFile Size: {3}", attach.Name, attach.Size, orgFileSize, optFileSize));
                        // A failure here leaves this method as AddFileAttachmentException, so the
                        // attachment is recorded in neither the success list nor the failure list.
                        AddAttachment(attach, listAttachToRemove, tempOutFilename, boundItem, context);
                    }
                    // fail
                    else
                    {
                        if (NXStatus.NX_USER_CANCELLED == status)
                        {
                            NXLogger.LogInfo(string.Format("Optimization Failure. Attachment name: {0}, Attachment size: {1}, NXStatus: {2} ", attach.Name, orgFileSize, status.ToString()));
                            // If HandleStoppedOrPaused returns instead of throwing, the
                            // cancellation falls through and is recorded as a failure with its
                            // converted error code.
                            _scanStopPause.HandleStoppedOrPaused();
                        }

                        // handle generic error codes
                        errorCode = ErrorCodeConverter.FromNXStatus(status);
                        // A non-success status must never map to NoError. If it does,
                        // BadErrorCodeException is thrown, and ProcessAttachments skips the
                        // attachment without recording it in any list.
                        if (ErrorCode.NoError == errorCode)
                        {
                            NXLogger.LogInfo(string.Format("Optimization Failure. Attachment name: {0}, Attachment size: {1}, NXStatus: {2} maps incorrectly to NoError", attach.Name, orgFileSize, status.ToString()));
                            throw new BadErrorCodeException();
                        }

                        NXLogger.LogInfo(string.Format("Optimization Failure. Aattachment name: {0}, Attachment size: {1}, NXStatus: {2}, ErrorCode: {3}", attach.Name, orgFileSize, status.ToString(), errorCode.ToString()));
                    }
                }
            }

            return NXStatus.NX_SUCCESS == status;
        }

        /// <summary>
        /// Like AddFileAttachmentException, it carries nothing, because the cause was logged before
        /// it was thrown.
        /// </summary>
        public class BadErrorCodeException : Exception
        {
            public BadErrorCodeException() : base() { }
        }

        /// <summary>
        /// Compares the item's date with the ImgOptOlderThan threshold, measured from the scan
        /// start time. When both the sent and received dates are invalid, DateTime.MinValue is
        /// still passed on and only a warning is logged.
        /// </summary>
        private bool CheckItemIsOldEnough(Item boundItem, IFileTypesValuesImmutable filetypes, IScanStateCountersBase counters)
        {
            EmailMessage item = boundItem as EmailMessage;
            DateTime itemDateTime = ExchangeOptimiserHelper.GetItemDateTime(boundItem);
            if (DateTime.MinValue == itemDateTime)
            {
                NXLogger.LogWarning(string.Format("Both the sent & received date time of the email are not valid. Subject: {0}", item.Subject));
            }

            return ExchangeOptimiserHelper.IsItemOldEnough(itemDateTime, filetypes.ImgOptOlderThan, counters.StartTime);
        }

        /// <summary>
        /// Returns true when the item should be skipped as already processed. With no NXOpt
        /// property it returns false, so the item is optimised. With a tag that records
        /// hidden-content removal it returns true. With a tag that does not, it returns false only
        /// once the item has become old enough for hidden-content removal, so the item is processed
        /// a second time to strip that content.
        /// </summary>
        private bool CheckItemIsAlreadyOptimized(Item boundItem, ISettingsValuesImmutable settings, IScanStateCountersBase counters)
        {
            bool result = false;

            // If this message was an already-optimised item, see if it is time to remove
            // any hidden content.
            ItemExtProperty itemExtProp = GetNXOptPropertyData(boundItem);
            if (null == itemExtProp)
            {
                return result;
            }

            DateTime itemDateTime = ExchangeOptimiserHelper.GetItemDateTime(boundItem);
            EmailMessage item = boundItem as EmailMessage;
            if (itemExtProp.HiddenContentRemoved)
            {
                NXLogger.LogDebug(string.Format("The already-optimised item has already had hidden content removed. Email Subject: {0}, Item sent: {1}, Item received: {2}", item.Subject, boundItem.DateTimeSent, boundItem.DateTimeReceived));
                result = true;
            }
            else
            {
                ExchangeOptimiserHelper.HiddenContentStatus hiddenContentStatus = ExchangeOptimiserHelper.ApplyHiddenContentOptions(itemDateTime, settings, counters.StartTime);
                if (ExchangeOptimiserHelper.HiddenContentStatus.ItemIsOldEnoughForRemovalOfHiddenContent != hiddenContentStatus)
                {
                    if (ExchangeOptimiserHelper.HiddenContentStatus.UserHasDisabledRemovalOfHiddenContent == hiddenContentStatus)
                    {
                        NXLogger.LogDebug(string.Format("The user has disabled removal of hidden content in the settings. Email Subject: {0}, Item sent: {1}, Item received: {2}", item.Subject, boundItem.DateTimeSent, boundItem.DateTimeReceived));
                    }
                    else
                    {
                        NXLogger.LogDebug(string.Format("The already-optimised item is not old enough to have hidden content removed. Email Subject: {0}, Item sent: {1}, Item received: {2}", item.Subject, boundItem.DateTimeSent, boundItem.DateTimeReceived));
                    }
                    // For example, an item tagged on an earlier scan while still too young is
                    // skipped again. The same applies when the user has disabled hidden-content
                    // removal.
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Walks the attachments by index, up to the count taken before the loop. Attachments
        /// appended by AddAttachment during the loop therefore lie beyond that count and are never
        /// processed again. Item attachments and attachments with a null name are skipped without
        /// being recorded in any list.
        /// </summary>
        private void ProcessAttachments(Item boundItem, IScanStopPause scanStopPause, List<OptFailureData> optFailureList, List<OptSuccessData> optSuccessList, List<OptUnsupportedData> optUnsupportedList, List<OptNotSelectedData> optNotSelectedList, ISettingsValuesImmutable settings, IFileTypesValuesImmutable filetypes, TempFileManager tempFileManager, DateTime startTime, IContextInfo context, out List<Attachment> listAttachToRemove)
        {
            listAttachToRemove = new List<Attachment>();
            int count = boundItem.Attachments.Count;

            for (int i = 0; i < count; i++)
            {
                // A pause or stop is checked before each attachment, so the scan can halt between
                // downloads.
                scanStopPause.HandleStoppedOrPaused();

                Microsoft.Exchange.WebServices.Data.Attachment attach = boundItem.Attachments[i];
                if (attach is ItemAttachment)
                {
                    // emails inside email attachments. Ignore
                    continue;
                }

                if (null == attach.Name)
                {
                    NXLogger.LogInfo(string.Format("Attachment with Null Name"));
                    continue;
                }

                NXLogger.LogInfo(string.Format("Processing attachment: {0}", attach.Name));

                // update counters
                string ext = SupportedFileType.GetCanonicalExtension(attach.Name);
                SupportedFileType.Type fileType = SupportedFileType.FromExtension(ext);

                if (SupportedFileType.Type.Unsupported == fileType)
                {
                    // Unsupported attachments are recorded with attach.Size before the
                    // FileAttachment cast, so they are counted whatever their kind.
                    optUnsupportedList.Add(new OptUnsupportedData(fileType, ext, (ulong)attach.Size));
                    continue;
                }

                FileAttachment file = attach as FileAttachment;
                try
                {
                    if (null == file)
                    {
                        continue;
                    }

                    // Supported types the user did not select are counted as not selected and are
                    // not downloaded.
                    if (!IsIncludedFiletype(ext, filetypes))
                    {
                        optNotSelectedList.Add(new OptNotSelectedData(fileType, ext, (ulong)file.Size));
                        continue;
                    }

                    UInt64 orgSize = 0;
                    UInt64 optSize = 0;
                    ErrorCode errorCode = ErrorCode.NoError;

                    // optimize attachment
                    string filename;
                    bool success = OptimizeAttachment(tempFileManager, attach, boundItem, settings, filetypes, startTime, context, ref listAttachToRemove, out filename, out orgSize, out optSize, out errorCode);

                    if (success)
                    {
                        optSuccessList.Add(new OptSuccessData(filename, fileType, ext, orgSize, optSize));
                    }
                    else
                    {
                        optFailureList.Add(new OptFailureData(fileType, ext, orgSize, errorCode));
                    }
                }
                catch (UserPausedException)
                {
                    NXLogger.LogInfo("Handling UserPausedException");
                    throw;
                }
                catch (NXExchangeServiceRunRequiresAttentionException)
                {
                    NXLogger.LogInfo("Handling NXExchangeServiceStopRunException");
                    throw;
                }
                catch (BadErrorCodeException)
                {
                    //These have been logged so don't bother logging a new exception.
                    continue;
                }
                catch (AddFileAttachmentException)
                {
                    //These have been logged so don't bother logging a new exception.
                    continue;
                }
                catch (NXPowerLiteException ex)
                {
                    NXLogger.LogException(ex, true, "Failed to optimize attachment.", ItemErrorInfo(new ServiceItem(boundItem)) + " " + context.ToString());
                    NXEventLogger.LogDetectFatal(NXLogger.GetLastMessage());

                    throw new NXPowerLiteFatalException(ex.Message, NXPowerLiteFatalException.FatalExceptionType.OptimizerInternal);
                }
                catch (Exception ex)
                {
                    NXLogger.LogException(ex, false, string.Format("General problem processing attachment: {0}", attach.Name), context.ToString());
                    continue;
                }
            }
        }

        /// <summary>
        /// The number of attachments added is the current collection size minus the count captured
        /// in Optimize before processing, and it must equal the number of originals queued. For
        /// example, 3 attachments with 2 optimised leaves 5 in the collection, and 5 - 3 = 2
        /// matches 2 queued. If an add succeeded but its property copy failed, 4 - 3 = 1 against 0
        /// queued returns false.
        /// </summary>
        private bool CheckAddingAndRemovingAttachmentCountsAgree(Item boundItem, List<Attachment> listAttachToRemove, CandidateData candidateData)
        {
            int removingCount = listAttachToRemove.Count;
            int addingCount = boundItem.Attachments.Count - (int)candidateData.AttachmentCount;
            if (removingCount != addingCount)
            {
                NXLogger.LogError(string.Format("The number of attachments that we are going to move doesn't equal the number of attachments that we are adding to the item! Attachments removing count: {0}, Attachments adding count: {1}.  Aborting this item and going onto the next item.", removingCount, addingCount));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Set at the start of each Optimize call and read later by CancelCallback and by
        /// OptimizeAttachment's cancellation path.
        /// </summary>
        IScanStopPause _scanStopPause;
        /// <summary>
        /// Processes one item in order: skip checks, attachment processing, count check, attachment
        /// swap, tagging, counters. Each exit records exactly one item counter, except the null-id
        /// exit, pause and fatal exceptions, and a run of the unknown-state handler that escalates
        /// to fatal.
        /// </summary>
        public void Optimize(INXItem nxItem, INXExchangeService service, ISettingsValuesImmutable settings, IFileTypesValuesImmutable filetypes, IScanStateCountersBase counters, IScanStopPause scanStopPause, IContextInfo context)
        {
            _scanStopPause = scanStopPause;
            CandidateData candidateData = new CandidateData();
            Item boundItem = null;
            EmailStateCache emailStateCache = null;

            // Items without an id return before any counter is touched.
            if (null == nxItem.Id)
                return;

            // The lists are created before the try so the NXUnknownStateException handler can log
            // optSuccessList even if the failure happens early.
            List<OptFailureData> optFailureList = new List<OptFailureData>();
            List<OptSuccessData> optSuccessList = new List<OptSuccessData>();
            List<OptUnsupportedData> optUnsupportedList = new List<OptUnsupportedData>();
            List<OptNotSelectedData> optNotSelectedDataList = new List<OptNotSelectedData>();

            using (TempFileManager tempFileManager = new TempFileManager(context))
            {
                try
                {
                    boundItem = nxItem.ExchangeItem;
                    _scanStopPause.HandleStoppedOrPaused();
                    // The sizes and attachment count are captured before any attachment is added.
                    // Every counter update for this item uses them, and AttachmentCount is the
                    // baseline for the count check.
                    candidateData.ItemSize = (ulong)boundItem.Size;
                    candidateData.AttachmentCount = boundItem.Attachments.Count;
                    candidateData.AttachmentSize = ItemTypesHelper.AttachmentFileSize(boundItem);
                    optFailureList = new List<OptFailureData>();
                    optSuccessList = new List<OptSuccessData>();
                    optUnsupportedList = new List<OptUnsupportedData>();
                    optNotSelectedDataList = new List<OptNotSelectedData>();

                    EmailMessage item = boundItem as EmailMessage;
                    // The snapshot of the item as it was before any change lets the unknown-state
                    // handler tell whether the server copy was modified.
                    emailStateCache = new EmailStateCache(item);

                    // Age is checked before the NXOpt tag. An item that is too young is counted as
                    // ItemSkippedDefault even if it already carries a tag.
                    if (!CheckItemIsOldEnough(boundItem, filetypes, counters))
                    {
                        NXLogger.LogDebug(string.Format("The item is not old enough to optimised. Email subject: {0}, Item sent: {1}, Item received: {2}", item.Subject, boundItem.DateTimeSent, boundItem.DateTimeReceived));
                        counters.UpdateItemCounter(ItemCounterType.Type.ItemSkippedDefault, candidateData.ItemSize, candidateData.AttachmentCount, candidateData.AttachmentSize);
                        return;
                    }

                    if (CheckItemIsAlreadyOptimized(boundItem, settings, counters))
                    {
                        counters.UpdateItemCounter(ItemCounterType.Type.ItemSkippedAlreadyProcessed, candidateData.ItemSize, candidateData.AttachmentCount, candidateData.AttachmentSize);
                        return;
                    }

                    List<Microsoft.Exchange.WebServices.Data.Attachment> listAttachToRemove = null;
                    ProcessAttachments(boundItem, scanStopPause, optFailureList, optSuccessList, optUnsupportedList, optNotSelectedDataList, settings, filetypes, tempFileManager, counters.StartTime, context, out listAttachToRemove);

                    if (!CheckAddingAndRemovingAttachmentCountsAgree(boundItem, listAttachToRemove, candidateData))
                    {
                        counters.UpdateItemCounter(ItemCounterType.Type.ItemError, candidateData.ItemSize, candidateData.AttachmentCount, candidateData.AttachmentSize);
                        return;
                    }

                    scanStopPause.HandleStoppedOrPaused();
                    // The item is updated and tagged only when at least one original was replaced.
                    // Otherwise only the counters change.
                    if (0 < listAttachToRemove.Count)
                    {
                        NXLogger.LogDebug("Updating item with newly added optimised attachments and deleting originals of those. ");
                        AttachmentsUpdater.AttachmentsUpdateError updateError = AttachmentsUpdater.AttachmentsUpdateError.NoError;
                        AttachmentsUpdater attachmentsUpdater = new AttachmentsUpdater(service, boundItem, listAttachToRemove, (int)(candidateData.AttachmentCount), context);
                        Item updatedItem = attachmentsUpdater.Update(out updateError);

                        // When creating the attachments fails, the item is counted as an error and
                        // UpdateCounters is not reached. A null result for any other reason still
                        // leads to counting the item as optimised, but leaves it untagged.
                        if (null == updatedItem && AttachmentsUpdater.AttachmentsUpdateError.CreateAttachmentsError == updateError)
                        {
                            NXLogger.LogError("Call to CreateAttachmentsUpdateItem returned null, therefore stop processing this item and skip to the next item.");
                            counters.UpdateItemCounter(ItemCounterType.Type.ItemError, candidateData.ItemSize, candidateData.AttachmentCount, candidateData.AttachmentSize);
                            return;
                        }

                        if (null != updatedItem)
                        {
                            DateTime itemDateTime = ExchangeOptimiserHelper.GetItemDateTime(boundItem);
                            // The same inputs as in OptimizeAttachment decide whether this pass
                            // removed hidden content. The tag stores this flag, and
                            // CheckItemIsAlreadyOptimized reads it on later scans.
                            bool hiddenContentRemoved = ExchangeOptimiserHelper.HiddenContentStatus.ItemIsOldEnoughForRemovalOfHiddenContent == ExchangeOptimiserHelper.ApplyHiddenContentOptions(itemDateTime, settings, counters.StartTime);
                            AddOrUpdateNXOptItemProperty(updatedItem, service, listAttachToRemove, hiddenContentRemoved, context, scanStopPause);
                        }
                        else // updatedItem == null and no create attachment error
                        {
                            NXLogger.LogError("Call to DeleteAttachmentsUpdateItem returned null, therefore we proceed without tagging this item.");
                        }
                    }

                    scanStopPause.HandleStoppedOrPaused();
                    UpdateCounters(optSuccessList, optFailureList, optUnsupportedList, optNotSelectedDataList, candidateData, counters);
                }
                catch (NXUnknownStateException ex)
                {
                    NXLogger.LogInfo("Handling Exchange exception and assessing state.");

                    NXLogger.LogInfo("Optimized files:");
                    foreach (OptSuccessData osd in optSuccessList)
                    {
                        NXLogger.LogInfo(string.Format("File: {0} New size: {1}", osd.Filename, osd.OptimizedFileSize));
                    }

                    List<ItemId> itemIds = new List<ItemId>();
                    itemIds.Add(boundItem.Id);

                    bool isUnchanged = false;
                    try
                    {
                        ServiceResponseCollection<GetItemResponse> results = service.LoadItems(itemIds, _scanStopPause, new ExtendedPropertyDefinition[] { ItemExtendedPropertyUtilities.NXOptExtendedPropertyDefinition });
                        if (results.Count > 0)
                        {
                            Item newItem = results.First().Item;
                            isUnchanged = emailStateCache.IsUnchanged(newItem);
                        }
                    }
                    catch (Exception loadEx)
                    {
                        NXLogger.LogException(loadEx, false, string.Empty, string.Empty);
                        // A reload that fails counts as changed, so the run stops rather than
                        // carry on with an item in an unknown state.
                        isUnchanged = false;
                    }

                    if (isUnchanged)
                    {
                        //We can continue because the item looks like we couldn't have written anything into it.
                        NXLogger.LogInfo("Message seems unaffected so we can continue");
                        counters.UpdateItemCounter(ItemCounterType.Type.ItemError, candidateData.ItemSize, candidateData.AttachmentCount, candidateData.AttachmentSize);
                        return;
                    }
                    else
                    {
                        //We could have had a part damage the item so we need to stop.
                        NXLogger.LogInfo("Message has changed so we are going to stop processing.");
                        throw new NXPowerLiteFatalException(ex.OrigException.Message, NXPowerLiteFatalException.FatalExceptionType.ExchangeChangedState);
                    }
                }
                catch (NXPowerLiteFatalException)
                {
                    NXLogger.LogInfo("Handling NXPowerLiteFatalException");
                    throw;
                }
                catch (UserPausedException)
                {
                    NXLogger.LogInfo("Handling UserPausedException");
                    throw;
                }
                catch (Exception ex)
                {
                    NXLogger.LogException(ex, false, "Error optimizing Item attachments.", context.ToString());
                    counters.UpdateItemCounter(ItemCounterType.Type.ItemError, candidateData.ItemSize, candidateData.AttachmentCount, candidateData.AttachmentSize);
                }
            }
        }

        /// <summary>
        /// Adds up the sizes of an item's attachments, excluding item attachments and attachments
        /// with a null name. Unsupported ones are added via attach.Size. Supported ones are added
        /// only if they are FileAttachments.
        /// </summary>
        private ulong FileSizeOfItem(Item item)
        {
            ulong fileSize = 0;
            foreach (Microsoft.Exchange.WebServices.Data.Attachment attach in item.Attachments)
            {
                if (attach is ItemAttachment)
                {
                    // emails inside email attachments. Ignore
                    continue;
                }

                if (null == attach.Name)
                {
                    NXLogger.LogInfo(string.Format("Attachment with Null Name"));
                    continue;
                }

                NXLogger.LogInfo(string.Format("Skipping attachment: {0}", attach.Name));

                string ext = SupportedFileType.GetCanonicalExtension(attach.Name);
                SupportedFileType.Type fileType = SupportedFileType.FromExtension(ext);

                if (SupportedFileType.Type.Unsupported == fileType)
                {
                    fileSize += (ulong)attach.Size;
                    continue;
                }

                FileAttachment file = attach as FileAttachment;
                if (null != file)
                {
                    fileSize += (ulong)file.Size;
                }
            }
            return fileSize;
        }

        /// <summary>
        /// Get the NXOpt properties from the item if there are some.
        /// </summary>
        /// <param name="boundItem"></param>
        /// <returns></returns>
        private ItemExtProperty GetNXOptPropertyData(Item boundItem)
        {
            ItemExtProperty nxOptPropData = null;

            if (null != boundItem.ExtendedProperties)
            {
                int i = 0;
                foreach (ExtendedProperty prop in boundItem.ExtendedProperties)
                {
                    NXLogger.LogDebug(string.Format("Property name: {0}, index: {1}", prop.PropertyDefinition.Name, i++));

                    if (ItemExtendedPropertyUtilities.NXOptExtendedPropertyDefinition.PropertySetId == prop.PropertyDefinition.PropertySetId)
                    {
                        nxOptPropData = ItemExtendedPropertyUtilities.GetProperty(prop);
                        NXLogger.LogDebug(string.Format("\tProperty - Version: {0}, Last optimised by Exchange Optimiser: {1}, Hidden Content Removed: {2}", nxOptPropData.Version, nxOptPropData.LastModifiedByOptimiser, nxOptPropData.HiddenContentRemoved));
                        break;
                    }
                }
            }

            return nxOptPropData;
        }

        /// <summary>
        /// The product version string must have exactly three dot-separated integer parts. For
        /// example, "4.2.1" yields 4, 2 and 1. A four-part string, or one with a non-numeric part,
        /// leaves a -1 in place and throws. AddOrUpdateNXOptItemProperty catches that exception, so
        /// the item is left untagged.
        /// </summary>
        private ItemExtProperty.VersionData GetVersionData()
        {
            ItemExtProperty.VersionData version = new ItemExtProperty.VersionData();
            version.Major = -1;
            version.Minor = -1;
            version.Tiny = -1;
            string versionNumber = SharedCS.AssemblyProperties.GetVersion();

            string[] parts = versionNumber.Split('.');
            if (3 == parts.Length)
            {
                int v = 0;
                if (Int32.TryParse(parts[0], out v))
                {
                    version.Major = v;
                }

                if (Int32.TryParse(parts[1], out v))
                {
                    version.Minor = v;
                }

                if (Int32.TryParse(parts[2], out v))
                {
                    version.Tiny = v;
                }
            }

            if (-1 == version.Major || -1 == version.Minor || -1 == version.Tiny)
            {
                throw new Exception("Error obtaining version data for product.");
            }

            return version;
        }

        /// <summary>
        /// Add or update a new NXOpt extended property to the supplied item.
        /// 
        /// Note: Failures are logged and not rethrown.
        /// </summary>
        /// <param name="item">
        /// The item to tag and update through the service.
        /// </param>
        /// <param name="originalsOfOptAtts">
        /// The list of attachments that were optimised. We need the sum of their
        /// original sizes added to the new NXOpt extended property.
        /// </param>
        /// <param name="hiddenContentRemoved">
        /// Flags whether the whole purpose of optimising the item/attachment
        /// was to remove hidden content.
        /// </param>
        private void AddOrUpdateNXOptItemProperty(Item item, INXExchangeService service, List<Attachment> originalsOfOptAtts, bool hiddenContentRemoved, IContextInfo context, IScanStopPause scanStopPause)
        {
            // A null item is logged with the context and nothing is written.
            if (null == item)
            {
                NXLogger.LogError("Bound item returned is null when trying to add NXOpt item property. Failed to set extended property 'NXOpt'. " + context.ToString());
                return;
            }

            try
            {
                // if we manage to set the NXOpt extended property without 
                // error, then consider the item sucessfully tagged as having
                // gone through the optimiser.
                long fileTime = item.LastModifiedTime.ToFileTimeUtc();

                ItemExtProperty itemExtendedProperty = new ItemExtProperty(GetVersionData(), fileTime, hiddenContentRemoved);
                // The service update is sent only when SetProperty reports true. The number of
                // replaced originals is passed along with the tag.
                if (ItemExtendedPropertyUtilities.SetProperty(item, itemExtendedProperty, originalsOfOptAtts.Count))
                {
                    service.ItemTaggingUpdateItem(item, context);
                }
            }
            catch (Exception ex)
            {
                NXLogger.LogException(ex, false, "Failed to set extended property 'NXOpt'", context.ToString());
            }
        }

        /// <summary>
        /// ".zip" is decided by IncludeFilesInZip alone. Any other extension must exactly match a
        /// selected extension with a leading dot added; for example, a selected "docx" matches
        /// ".docx". With no selected extensions, every non-zip type returns false.
        /// </summary>
        private bool IsIncludedFiletype(string fileExt, IFileTypesValuesImmutable filetypes)
        {
            if (".zip" == fileExt)
            {
                return filetypes.IncludeFilesInZip;
            }

            foreach (ExtensionType extensionType in filetypes.SelectedFileExtensions)
            {
                if ("." + extensionType._extension == fileExt)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Polled by the optimiser during OptimizeEx. Returning true cancels the current
        /// optimisation, and only the pause state is checked here.
        /// </summary>
        public bool CancelCallback()
        {
            return _scanStopPause.IsPaused();
        }

        public void ProgressCallback(UInt32 total, UInt32 done)
        {
        }

        /// <summary>
        /// Builds a one-line description of the item for the fatal log entry written when the
        /// optimiser library throws.
        /// </summary>
        string ItemErrorInfo(IServiceItem serviceItem)
        {
            return string.Format("ITEM DETAILS: Subject: {0}, Creation Date: {1}, Sent Date: {2}, Received Date: {3}, Sender: {4}, Recipient: {5}.", serviceItem.MessageSubject, serviceItem.MessageDateTimeCreated, serviceItem.MessageDateTimeSent, serviceItem.MessageDateTimeReceived, serviceItem.MessageSender, serviceItem.MessageReceivedBy);
        }
    }
}
