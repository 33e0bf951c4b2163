namespace SharedCS.Counters
{
    public static class ItemCounterType
    {
        /// <summary>
        /// An item-counter type. Its ToString is the key its counts are stored and read under: one
        /// of the six item-counter types of the report database (DBHelper's seed, all starting with
        /// "items"). The names the code uses are aliases of these six, and being a class rather
        /// than an enum, an alias can never change the key.
        /// </summary>
        public sealed class Type
        {
            private readonly string _key;

            private Type(string key)
            {
                _key = key;
            }

            public override string ToString()
            {
                return _key;
            }

            // The six types in the report's order; the state counters read them under these names.
            public static readonly Type Files = new Type("itemsIgnored");
            public static readonly Type Folders = new Type("itemsUnread");
            public static readonly Type MAPI = new Type("itemsNotOldEnough");
            public static readonly Type PublicFolders = new Type("itemsAlreadyOptimised");
            public static readonly Type X400 = new Type("itemsCandidate");
            public static readonly Type Exchange = new Type("itemsError");

            // The same six, in the same order, as the finished scan logs them.
            public static readonly Type MAILBOX = Files;
            public static readonly Type MAIL = Folders;
            public static readonly Type CALENDAR = MAPI;
            public static readonly Type CONTACTS = PublicFolders;
            public static readonly Type TASKS = X400;
            public static readonly Type JOURNAL = Exchange;

            // What the visitors count: not an e-mail, unread, too recent, already tagged, read
            // e-mail (scanned or optimised), failed.
            public static readonly Type Unsupported = Files;
            public static readonly Type OtherSkipped = Files;
            public static readonly Type Unread = Folders;
            public static readonly Type EmailSkipped = Folders;
            public static readonly Type ItemSkippedDefault = MAPI;
            public static readonly Type ItemSkippedAlreadyProcessed = PublicFolders;
            public static readonly Type Read = X400;
            public static readonly Type ItemOptimized = X400;
            public static readonly Type ItemError = Exchange;
        }
    }
}
