using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace NXExchangeScannerFramework
{
	//some users have a folder scanned twice, changing hierarchies cause FolderId.Equals() -> true.
	//keep one list of scanned folders, so we can prevent double scan.
	public class ScannedFolderList
	{
		private List<FolderId> _scannedFolders = new List<FolderId>();

		/// <summary>
		/// Returns true only the first time an id is seen, and records it then.
		/// </summary>
		public bool AllowScanFolder(FolderId folderId)
		{
			if (_scannedFolders.Contains(folderId))
			{
				return false;
			}

			_scannedFolders.Add(folderId);
			return true;
		}

	}
}
