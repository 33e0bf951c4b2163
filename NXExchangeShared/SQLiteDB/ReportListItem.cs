namespace NXExchangeShared.SQLiteDB
{
    /// <summary>
    /// A Report List Item.
    /// </summary>
    public struct ReportListItem
    {
        /// <summary>
        /// Report ID.
        /// </summary>
        public long ReportID;     
        
        /// <summary>
        /// Completion Date and Time of the scan whose results it contains.
        /// </summary>
        public string CompletedDateTime;
    }
}
