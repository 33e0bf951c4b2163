/*
 * Holds fixed totals for one type: the count and size of its items and of their attachments. The
 * constructor stores all five values, and the read-only properties return them unchanged.
 */
using SharedCS.Counters;

namespace NXExchangeShared.Scanner
{
    
    /// <summary>
    /// Type Item Counter
    /// </summary>
    public class TypeItemCounterDB : ITypeItemCounter 
    {
        /// <summary>
        /// The fields are set only in the constructor, so an instance never changes after it is
        /// built.
        /// </summary>
        private string _typeName;
        private long _itemCount;
        private ulong _itemSize;
        private long _attachmentCount;
        private ulong _attachmentSize;
                
        /// <summary>
        /// Instance intialiserclass
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="itemCount"></param>
        /// <param name="itemSize"></param>
        public TypeItemCounterDB(string typeName, long itemCount, 
            ulong itemSize, long attachmentCount, ulong attachmentSize) 
        {
            _typeName = typeName;
            _itemCount = itemCount;
            _itemSize = itemSize;
            _attachmentCount = attachmentCount;
            _attachmentSize = attachmentSize;
        }    

        /// <summary>
        /// Type Name 
        /// </summary>
        public string TypeName 
        {
            get { return _typeName; }	
        }

        /// <summary>
        /// Size
        /// </summary>
        public ulong Size 
        {
            get 
            {
                // This is the items' total size alone; AttachmentSize is kept apart, and nothing
                // here adds the two together.
                return _itemSize;
            }
        }

        /// <summary>
        /// Count
        /// </summary>
        public long Count 
        {
            get
            {
                return _itemCount;
            }
        }

        /// <summary>
        /// Attachment Count
        /// </summary>
        public long AttachmentCount
        {
            get
            {
                // Counts are held as signed long while sizes are unsigned ulong, so sizes cannot
                // be negative.
                return _attachmentCount;
            }
        }

        /// <summary>
        /// Attachment Size
        /// </summary>
        public ulong AttachmentSize
        {
            get 
            {
                return _attachmentSize;
            }
        }
    }

}
