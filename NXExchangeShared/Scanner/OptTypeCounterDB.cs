/*
 * Read-only IOptTypeCounter for one type, built from totals passed in whole to the constructor.
 * Optimisable size and count are not stored but derived on each read by subtracting the skipped
 * figures from the totals.
 */
using SharedCS.Counters;

namespace NXExchangeShared.Scanner
{
    class OptTypeCounterDB : IOptTypeCounter
    {
        public OptTypeCounterDB(string typeName, long totalFileCount, ulong totalFileSize, ulong reclaimedFileSize, ulong skippedFileSize, long numberOfSkippedFiles)
        {
            _typeName = typeName;
            _totalFileCount = totalFileCount;
            _totalFileSize = totalFileSize;
            _reclaimedFileSize = reclaimedFileSize;
            _skippedFileSize = skippedFileSize;
            _numberOfSkippedFiles = numberOfSkippedFiles;
        }

        /// <summary>
        /// Unsigned subtraction that expects skippedFileSize not to exceed totalFileSize. Example:
        /// total 1000 and skipped 200 give 800.
        /// </summary>
        public ulong TotalOptimizableFileSize
        {
            get { return _totalFileSize - _skippedFileSize; }
        }

        /// <summary>
        /// Same derivation for counts: 50 files with 5 skipped gives 45.
        /// </summary>
        public long TotalOptimizableFileCount
        {
            get { return _totalFileCount - _numberOfSkippedFiles; }
        }

        public ulong Reclaimed
        {
            get { return _reclaimedFileSize; }
        }

        public ulong TotalSkippedFileSize
        {
            get { return _skippedFileSize; }
        }

        public long TotalSkippedFileCount
        {
            get { return _numberOfSkippedFiles; }
        }

        public string TypeName
        {
            get { return _typeName; }
        }

        public long TotalFileCount
        {
            get
            {
                return _totalFileCount;
            }
        }

        public ulong TotalFileSize
        {
            get
            {
                return _totalFileSize;
            }
        }

        private string _typeName;
        private long _totalFileCount;
        private ulong _totalFileSize;
        private ulong _reclaimedFileSize;
        private ulong _skippedFileSize;
        private long _numberOfSkippedFiles;

    }
}
