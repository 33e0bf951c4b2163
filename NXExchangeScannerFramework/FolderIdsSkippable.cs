using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using SharedCS;
using NXActiveDirectory;
using NXExchangeShared.ExchangeService;
using NXExchangeShared.Scanner;


namespace NXExchangeScannerFramework
{
	/// <summary>
	/// Used to determine whether the given FolderId must be skipped or not.
	/// Makes reference to its own constraints.....those of the well known
	/// folders we don't want to scan.
	/// </summary>
	public class FolderIdsSkippable : IFolderIdsSkippable
	{
		private List<FolderId> _msgFolderIdsToSkip;
		private List<FolderId> _archiveFolderIdsToSkip;
		private INXExchangeService _service;

		private WellKnownFolderName[] _wkfnMsgToSkip2010 = new WellKnownFolderName[]{
                                 WellKnownFolderName.DeletedItems, WellKnownFolderName.Drafts, 
                                 WellKnownFolderName.Journal, WellKnownFolderName.JunkEmail, WellKnownFolderName.Notes 
								 , WellKnownFolderName.Outbox, WellKnownFolderName.Tasks 
							};

		private WellKnownFolderName[] _wkfnArchiveToSkip2010 = new WellKnownFolderName[]{
								WellKnownFolderName.ArchiveDeletedItems
							};


		public FolderIdsSkippable(INXExchangeService service)
		{
			_service = service;
		}

		//test folders will be in the DeletedItems folder.
		public bool Skip(FolderId id, bool isArchiveId)
		{
			//If we've yet to describe the list of folders to scan do so...create ids
			//for the given well known folder names that we don't want to scan.
			List<FolderId> folderIdsToSkip = null;
			// Each skip list is built once, on first use, and kept for the life of this object.
			if (!isArchiveId)
			{
				if (_msgFolderIdsToSkip == null)
					_msgFolderIdsToSkip = CreateFolderIdsToSkip(_service, _wkfnMsgToSkip2010);
			}
			else
			{
				if (_archiveFolderIdsToSkip == null)
					_archiveFolderIdsToSkip = CreateFolderIdsToSkip(_service, _wkfnArchiveToSkip2010);
			}

			folderIdsToSkip = (isArchiveId == true) ? _archiveFolderIdsToSkip : _msgFolderIdsToSkip;

			// If no list could be built, every folder is skipped.
			bool skipId = (null == folderIdsToSkip) ? true : folderIdsToSkip.Contains(id);

			return skipId;			
		}

		/// <summary>
		/// Asks the service for each well-known folder's id. One call is made per name.
		/// </summary>
		private List<FolderId> CreateFolderIdsToSkip(INXExchangeService service, WellKnownFolderName[] wellKnownNames) 
		{
			List<FolderId> folderIdsToSkip = new List<FolderId>();
			FolderId folderId;

			foreach(WellKnownFolderName wellKnownName in wellKnownNames )
			{
				folderId = service.GetIdOfWellKnownFolderName(wellKnownName);
				folderIdsToSkip.Add(folderId);
			}

			return folderIdsToSkip;
		}
	}
}
