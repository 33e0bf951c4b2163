using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using NXActiveDirectory;
using NXExchangeShared.Scanner;
using SharedCS;
using NXExchangeShared.ExchangeService;

namespace NXExchangeScannerFramework
{
	/// <summary>
	/// This class is used to gather all the non-archive folders and the archive folders.
	/// It also populates strings which will describe the root folder the messages are in.
	/// For example MsgFolderRoot for non-archive folders and ArchiveMsgFolderRoot for archive folders.
	/// Soley used by the ItemIterator
	/// </summary>
	public class FolderIdsFilter
	{
		private INXExchangeService _service;
		private IFolderIdsSkippable _iFolderIdsSkippable;

		public FolderIdsFilter(INXExchangeService service, IFolderIdsSkippable iFolderIdsSkippable)
		{
			_service = service;
			_iFolderIdsSkippable = iFolderIdsSkippable;
		}

		/// <summary>
		/// Collects folder ids under the message root, then under the archive root. A failure on
		/// one root is recorded in result and does not stop the other, but the attention-required
		/// exception is rethrown.
		/// </summary>
		public List<KeyValuePair<FolderId, string>> GetScannableFolderIds(NXActiveDirectory.MailboxResult result
			, out int numFoldersThrewException
			, out int numTotalFolders
			, IContextInfo context)
		{
			List<KeyValuePair<FolderId, string>> folderIdsToScan = new List<KeyValuePair<FolderId, string>>();
			List<KeyValuePair<FolderId, string>> archiveFolderIdsToScan = new List<KeyValuePair<FolderId, string>>();

			// Both counters start at zero here so they stay valid when both lookups fail.
			numFoldersThrewException = 0;
			numTotalFolders = 0;
			try
			{
				// Set before each lookup so any exception logged through context names the root
				// being scanned.
				context.CurrentFolderRoot = "MsgFolderRoot";
				folderIdsToScan = _service.GetFolderIdsToScan(WellKnownFolderName.MsgFolderRoot, _iFolderIdsSkippable, out numFoldersThrewException, context);
			}
			catch (ServiceResponseException ex)
			{
				HandleServiceResponseException(ex, result, string.Format("Exception Message scanning message folder root, ServiceError {0}: ", ex.ErrorCode), context);
			}
			catch (NXExchangeServiceRunRequiresAttentionException)
			{
				throw;
			}
			catch (Exception ex)
			{
				HandleException(ex, result, "Exception Message scanning message folder root: ", context);
			}
			try
			{
				context.CurrentFolderRoot = "ArchiveMsgFolderRoot";
				// The archive root's failures are added to the message root's in
				// numFoldersThrewException.
				int numArchiveFoldersThrewException;
				archiveFolderIdsToScan = _service.GetFolderIdsToScan(WellKnownFolderName.ArchiveMsgFolderRoot, _iFolderIdsSkippable, out numArchiveFoldersThrewException, context);
				numFoldersThrewException += numArchiveFoldersThrewException;
			}
			catch (ServiceResponseException ex)
			{
				// Skip archive folders if the archive node can not be found.
				if (ServiceError.ErrorFolderNotFound != ex.ErrorCode)
				{
					HandleServiceResponseException(ex, result, string.Format("Exception Message scanning archive message folder root, ServiceError {0}: ", ex.ErrorCode), context);
				}
			}
			catch (NXExchangeServiceRunRequiresAttentionException)
			{
				throw;
			}
			catch (Exception ex)
			{
				HandleException(ex, result, "Exception Message scanning archive message folder root: ", context);
			}
			// Cleared so later log lines are not tagged with an archive root that no longer
			// applies.
			context.CurrentFolderRoot = null;

			// Message folders always come first and archive folders after them.
			folderIdsToScan.AddRange(archiveFolderIdsToScan);

			// The total counts folders that failed as well as folders returned. For example, 3
			// failed and 20 returned gives 23.
			numTotalFolders = (numFoldersThrewException + folderIdsToScan.Count);

			return folderIdsToScan;
		}

		/// <summary>
		/// Records the error text and maps the Exchange error code to a mailbox status. Any code
		/// not listed here becomes AccessIssueForMailboxOrFolder.
		/// </summary>
		private void HandleServiceResponseException(ServiceResponseException ex, NXActiveDirectory.MailboxResult result, string strErrorPrefix, IContextInfo context)
		{
			NXLogger.LogException(ex, false, strErrorPrefix, " Error code: " + ex.ErrorCode + ". " + context.ToString() );
			result.ErrorText = ex.Message;

			if (ServiceError.ErrorImpersonateUserDenied == ex.ErrorCode ||
				ServiceError.ErrorInvalidRequest == ex.ErrorCode ||
				ServiceError.ErrorInvalidLicense == ex.ErrorCode)
			{
				result.Status = NXActiveDirectory.MailboxStatus.AccessNotGrantedForMailbox;
			}
			else if (ServiceError.ErrorFolderNotFound == ex.ErrorCode ||
					 ServiceError.ErrorMailboxNotFound == ex.ErrorCode)
			{
				// ErrorMailbox not found can be returned when testing Exchange Away Mailboxes all folders will 
				// throw this exception. This error (304) only occurs on Exchange SP2 servers when trying to scan an
				// Exchange away mailbox.
				result.Status = NXActiveDirectory.MailboxStatus.MailboxOrFoldersNotFound;
			}
			else if (ServiceError.ErrorMailboxStoreUnavailable == ex.ErrorCode)
			{
				result.Status = NXActiveDirectory.MailboxStatus.MailboxStoreUnavailable;
			}
			else
			{
				result.Status = NXActiveDirectory.MailboxStatus.AccessIssueForMailboxOrFolder;
			}
		}

		/// <summary>
		/// Any non-service exception is reported as a general access issue.
		/// </summary>
		private void HandleException(Exception ex, NXActiveDirectory.MailboxResult result, string strErrorPrefix, IContextInfo context)
		{
			NXLogger.LogException(ex, false, strErrorPrefix, context.ToString() );
			result.ErrorText = ex.Message;
			result.Status = NXActiveDirectory.MailboxStatus.AccessIssueForMailboxOrFolder;
		}
	}
}
