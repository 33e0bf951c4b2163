/*
 * Holds where a scan currently is (the user account, folder root, folder name, item id and
 * attachment name) and turns whatever has been set into a multi-line text for log messages. The
 * scanner writes the fields as it moves through a mailbox: FolderIdsFilter sets and then clears
 * CurrentFolderRoot, ItemsIterator sets CurrentFolderName, and both append ToString() to the
 * exceptions they log.
 */
using Microsoft.Exchange.WebServices.Data;
using NXExchangeShared.Scanner;
using NXActiveDirectory;

namespace NXExchangeScannerFramework
{
	public class ContextInfo : IContextInfo
	{
		#region data
		ItemId _currentItemId;
		string _currentAttachmentName;
		string _currentFolderName;
		IUserAccount _currentUserAccount;
		string _currentFolderRoot;
		#endregion

		#region IContextInfo Members
		/// <summary>
		/// The properties are write-only, so ToString is the only way to read the stored values.
		/// </summary>
		public ItemId CurrentItemId
		{
			set { _currentItemId = value; }
		}

		public string CurrentAttachmentName
		{
			set { _currentAttachmentName = value; }
		}

		public string CurrentFolderName
		{
			set { _currentFolderName = value; }
		}

		public IUserAccount CurrentUserAccount
		{
			set { _currentUserAccount = value; }
		}

		public string CurrentFolderRoot
		{
			set { _currentFolderRoot = value; }
		}
		#endregion

		#region object
		/// <summary>
		/// Each field adds its own line only when it is non-null, so with nothing set the result is
		/// just the header line. The user principal name is added only when both the account and
		/// its name are non-null.
		/// </summary>
		public override string ToString()
		{
			string retVal = "\nContext Info: ";

			if ((null != _currentUserAccount) && (null != _currentUserAccount.UserPrincipalName))
			{
				retVal += "\nUPN: " + _currentUserAccount.UserPrincipalName;
			}

			if (null != _currentFolderRoot)
			{
				retVal += "\nFolder root: " + _currentFolderRoot;
			}

			if (null != _currentFolderName)
			{
				retVal += "\nFolder name: " + _currentFolderName;
			}

			if (null != _currentItemId)
			{
				retVal += "\nItemId: " + _currentItemId;
			}

			if (null != _currentAttachmentName)
			{
				retVal += "\nAttachment name: " + _currentAttachmentName;
			}

			return retVal;
		}
		#endregion
	}
}
