/*
 * Works out the scan state from the account list's totals and from whether the item ID list still
 * holds IDs: a new scan, a resumed one, a finished one, or none of these. The checks run in a
 * fixed order and the first match wins.
 */
using NXActiveDirectory;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// This class serves to isolate the location of scan state
    /// logic (and avoid duplication of it).
    /// </summary>
    public class ScanStateHelper
    {
        public enum ScanIteratingState
        {
            StartingNewScan,
            ContinuingPreviousScan,
            PreviousScanCompleted,
            IndeterminateState
        }

        public static ScanIteratingState CurrentState(IUserAccountList iUserAccountsList, IItemIdList iItemIdList)
        {
            int numTotalAccounts = iUserAccountsList.NumAccounts;
            int numAccountsProcessed = iUserAccountsList.NumAccountsProcessed;
            bool currentMailboxHasUnprocessedItems = !iItemIdList.IsEmpty();

            if ((numTotalAccounts > 0) && (numAccountsProcessed == 0) && !currentMailboxHasUnprocessedItems)
            {
                return ScanIteratingState.StartingNewScan;
            }

            // Leftover IDs mean continuing even when every account counts as processed, e.g. 5 of
            // 5 processed with IDs left gives ContinuingPreviousScan.
            if (currentMailboxHasUnprocessedItems ||
                ((numTotalAccounts > 0) && (numAccountsProcessed > 0) && (numAccountsProcessed < numTotalAccounts)))
            {
                return ScanIteratingState.ContinuingPreviousScan;
            }

            if ((numTotalAccounts > 0) && (numTotalAccounts == numAccountsProcessed))
            {
                return ScanIteratingState.PreviousScanCompleted;
            }

            // Reached when there are no accounts and no IDs, or when more accounts count as
            // processed than exist and no IDs remain.
            return ScanIteratingState.IndeterminateState;
        }
    }
}
