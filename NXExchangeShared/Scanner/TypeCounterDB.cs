using SharedCS.Counters;

namespace NXExchangeShared.Scanner
{
    
    /// <summary>
    /// Type Counter Class
    /// </summary>
    public class TypeCounterDB : ITypeCounter 
    {
        /// <summary>
        /// These values are immutable after construction.
        /// </summary>
        private string _typeName;
        /// <summary>
        /// The count is signed while the size is unsigned, which matches TypeItemCounterDB.
        /// </summary>
        private long _totalFileCount;
        private ulong _totalFileSize;

        /// <summary>
        /// Instance intialiserclass
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="totalFileCount"></param>
        /// <param name="totalFileSize"></param>
        public TypeCounterDB(string typeName, long totalFileCount, ulong totalFileSize) 
        {
            // The values are stored as given. No totals are recomputed or checked against each
            // other.
            _typeName = typeName;
            _totalFileCount = totalFileCount;
            _totalFileSize = totalFileSize;
        }    

        /// <summary>
        /// Type Name 
        /// </summary>
        public string TypeName 
        {
            get { return _typeName; }	
        }

        /// <summary>
        /// Total File Count
        /// </summary>
        public long TotalFileCount 
        {
            get 
            {
                return _totalFileCount;
            }
        }

        /// <summary>
        /// Total File Size
        /// </summary>
        public ulong TotalFileSize 
        {
            get
            {
                return _totalFileSize;
            }
        }
    }

}
