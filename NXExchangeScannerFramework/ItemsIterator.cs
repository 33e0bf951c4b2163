using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using NXActiveDirectory;
using NXExchangeShared.ExchangeService;
using NXExchangeShared.Scanner;
using SharedCS;
using SharedCS.Configuration;
using System.Linq;

namespace NXExchangeScannerFramework
{
	/**
	 * Terminology:
	 * Item id - id of object in Exchange mailbox. This is a string, we can get
	 *  Item object containing metadata for this id (subject, to, from, attachment list, etc)
	 * 
	 * Item Id list - list of item ids stored in database. May contain duplicates
	 *   as well as items for deleted object.
	 * 
	 * Unique item id list - list of ids returned by iterator. Contains only
	 *   unique ids from the list above, does not contain ids of deleted objects.
	 * 
	 * Item Id list builder - an iterator of item list that is in build stage.
	 *   This iterator also supports reset and commit methods. Initially collect unique
	 *   item ids from Exchange and then feed them to SQL in capacity manageable by SQL.
	 * 
	 * Item Id list iterator - an iterator to item id list. Without reset / commit types.
	 */

	internal class ItemsIterator
	{
		#region data
		private IItemIdList _itemIdList;
		private IScanStopPause _iStopPause;
		private INXExchangeService _service;

		private ServiceResponseCollection<GetItemResponse> _prefetch;
		private int _prefetchOffset;

		private ExtendedPropertyDefinition[] _customPropertyDefs;
		private int _numFoldersThrewException;
		private int _numTotalFolders;
		private int _configuredPageSize;
		#endregion

		#region Public
		public ItemsIterator(INXExchangeService service
						, IScanStopPause iStopPause
						, IItemIdList itemIdList
						, ExtendedPropertyDefinition[] customPropertyDefs)
		{
			_service = service;
			_iStopPause = iStopPause;
			_numFoldersThrewException = 0;

			_itemIdList = itemIdList;
			_customPropertyDefs = customPropertyDefs;

			_configuredPageSize = GetConfiguredPageSize();
		}

		public int NumFoldersThrewException
		{
			get { return _numFoldersThrewException; }
		}

		public int NumTotalFolders
		{
			get { return _numTotalFolders; }
		}

		/// <summary>
		/// Resets the prefetch state and the id list, gathers ids folder by folder, then commits
		/// the list. Run it before CurrentItem is used.
		/// </summary>
		public void ScanMailboxForItems(NXActiveDirectory.MailboxResult result, IContextInfo context, DateTime mailboxScanStartTime)
		{
			_prefetch = null;
			_prefetchOffset = 0;
			_itemIdList.Reset();

			_iStopPause.HandleStoppedOrPaused();

			FolderIdsFilter folderIdsFilter = new FolderIdsFilter(_service, new FolderIdsSkippable(_service));
			// Fills the folder counters as it goes, so NumTotalFolders is valid only after this
			// call.
			List<KeyValuePair<FolderId, string>> folderIdsToScan = folderIdsFilter.GetScannableFolderIds(result, out _numFoldersThrewException, out _numTotalFolders, context);

			//for each folder collect all ids (through FindItem pagination)
			//append to existing ids
			ScanFolders(folderIdsToScan, context, mailboxScanStartTime);
			_itemIdList.Commit();
		}

		private void ScanFolders(List<KeyValuePair<FolderId, string>> folderIdsToScan, IContextInfo context, DateTime mailboxScanStartTime)
		{
			ScannedFolderList scannedFolders = new ScannedFolderList();

			foreach (KeyValuePair<FolderId, string> folderIdToScan in folderIdsToScan)
			{
				context.CurrentFolderName = folderIdToScan.Value;
				_iStopPause.HandleStoppedOrPaused();

				if (scannedFolders.AllowScanFolder(folderIdToScan.Key))
				{
					CollectItemsInFolder(folderIdToScan.Key, context, mailboxScanStartTime);
				}
			}
		}

		/// <summary>
		/// Returns null when there are no items left. Responses that carry errors are stepped past,
		/// and both offsets advance so the id list and the prefetch buffer stay in step.
		/// </summary>
		public INXItem CurrentItem()
		{
			NXItem retVal = null;

			GetItemResponse prefetchedItem = GetPrefetchedItem();
			if (null != prefetchedItem)
			{
				bool haveBatchProcessingLog = false;
				while (ServiceError.NoError != prefetchedItem.ErrorCode)
				{
					if (ServiceError.ErrorBatchProcessingStopped == prefetchedItem.ErrorCode)
					{
						if (false == haveBatchProcessingLog)
						{
							NXLogger.LogError("ErrorBatchProcessingStopped error(s) detected and skipped.");
							haveBatchProcessingLog = true;
						}
						// we get responses of these type periodically, so skip getting false errors in the log file
					}
					else
					{
						NXLogger.LogError(String.Format("GetItemResponse error at offset: {0}. ErrorCode {1}. ErrorMessage {2}. Moving to next GetItemResponse object."
						   , _prefetchOffset, prefetchedItem.ErrorCode, prefetchedItem.ErrorMessage));
					}
					_prefetchOffset++;
					_itemIdList.MoveNext();
					prefetchedItem = GetPrefetchedItem();	//might be the last one
					if (null == prefetchedItem)
					{
						// Every remaining response held an error, so there are no items left.
						return retVal;
					}
				}

				Item item = prefetchedItem.Item;
				retVal = new NXItem(item);
			}

			return retVal;
		}

		/// <summary>
		/// When the buffer is used up, loads the next page of ids. If the id list is empty, the old
		/// buffer stays and null is returned, because the offset is past its end.
		/// </summary>
		private GetItemResponse GetPrefetchedItem()
		{
			int prefetchPageSize = _configuredPageSize;
			if ((null == _prefetch) || (_prefetchOffset >= _prefetch.Count))
			{

				List<string> itemIdStrings = _itemIdList.GetNextItemIds(prefetchPageSize);
				if (itemIdStrings.Count > 0)
				{
					List<ItemId> itemIds = new List<ItemId>(itemIdStrings.Count);
					itemIds.AddRange(itemIdStrings.Select(itemIdStr => new ItemId(itemIdStr)));
					_prefetch = _service.LoadItems(itemIds, _iStopPause, _customPropertyDefs);
					_prefetchOffset = 0;	// reset offset
				}
			}

			if ((null != _prefetch) && (_prefetchOffset < _prefetch.Count))
			{
				return _prefetch[_prefetchOffset];
			}

			return null;
		}

		/// <summary>
		/// Advances the prefetch offset and the id list cursor together. Both must move as one.
		/// </summary>
		public void MoveNext()
		{
			_prefetchOffset++;
			_itemIdList.MoveNext();
		}
		#endregion

		#region Private
		/// <summary>
		/// Pages through the folder, oldest change first. Paging stops when the newest item on a
		/// page was modified at or after the mailbox scan start, which keeps the loop from chasing
		/// items changed during the scan.
		/// </summary>
		private void CollectItemsInFolder(FolderId folderId, IContextInfo context, DateTime mailboxScanStartTime)
		{
			int pageSizeToGetUniqueItemIds = _configuredPageSize;

			try
			{
				ItemView view = new ItemView(pageSizeToGetUniqueItemIds, 0);
				view.OrderBy.Add(ItemSchema.LastModifiedTime, SortDirection.Ascending);

				bool gatherMoreMailboxItemIds = true;

				FindItemsResults<Item> findResults = null;

				int gatheredMailboxItemIdsInFolder = 0;
				while (gatherMoreMailboxItemIds)
				{
					_iStopPause.HandleStoppedOrPaused();

					try
					{
						// The offset moves forward only when another page is requested. Items on
						// the last page are added once.
						view.Offset = gatheredMailboxItemIdsInFolder;
						findResults = _service.FindItems(folderId, view);
					}
					catch (ServiceResponseException sre)
					{
						// A failed page ends collection for this folder only. Ids gathered so far
						// stay in the list.
						NXLogger.LogError("Service response exception in CollectItemsInFolder: " + sre.ErrorCode);
						return;
					}
					catch (System.Exception ex)
					{
						NXLogger.LogException(ex, false, @"Error loading properties for items. ", context.ToString());
						return;
					}
					if (null == findResults)
					{
						return;
					}

					// Items.Count is taken to be nonzero whenever MoreAvailable is true.
					gatherMoreMailboxItemIds = ((findResults.MoreAvailable) && (mailboxScanStartTime > (findResults.Items[findResults.Items.Count - 1].LastModifiedTime)));
					if (gatherMoreMailboxItemIds)
					{
						gatheredMailboxItemIdsInFolder += findResults.Items.Count;
					}
					_itemIdList.Add(findResults.Items.Select(item => item.Id.ToString()));
				}	//we've collected all item ids in the folder
			}
			catch (System.ArgumentException ae)
			{
				string message = String.Format("Problem with the following argument when collecting items in folder: {0}", ae.ParamName);
				NXLogger.LogException(ae, false, message, context.ToString());
			}
			catch (System.Exception ex)
			{
				NXLogger.LogException(ex, false, @"Error collecting items in folder. ", context.ToString());
			}
		}

		const int DEFAULT_PAGE_SIZE = 250;

		/// <summary>
		/// Reads the page size from the app config. A value below 1 falls back to 250.
		/// </summary>
		private int GetConfiguredPageSize()
		{
			int pageSize = DEFAULT_PAGE_SIZE;
			AppConfigReaderWriter configReaderWriter = new AppConfigReaderWriter();
			configReaderWriter.ReadIntValue(AppConfigReaderWriter.Key.PageSize, ref pageSize, DEFAULT_PAGE_SIZE);
			if (pageSize < 1)
			{
				pageSize = DEFAULT_PAGE_SIZE;
			}

			return pageSize;
		}
		#endregion
	}
}
