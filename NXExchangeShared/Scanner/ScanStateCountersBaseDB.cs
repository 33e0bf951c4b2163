using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using SharedCS;
using SharedCS.Counters;
using static SharedCS.Counters.ErrorCodes;
using NXExchangeShared.SQLiteDB;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// Manipulate items within a scan state using the database.
    /// </summary>
    public class ScanStateCountersBaseDB : IScanStateCountersBase
    {
        /// <summary>
        /// Estimates the space saved per file type; Update turns it into a projected ReclaimedSize.
        /// </summary>
        private readonly IEstimatedReduction _estimatedReduction;
        private readonly SQLiteConnection _conn;
        private readonly List<string> _errorTypeNames;
        private readonly List<string> _supportedTypeNames;
        private readonly List<string> _itemCounterTypeNames;

        public ScanStateCountersBaseDB()
        {
            _estimatedReduction = new EstimatedReduction();
            // Every method runs its own commands on this one shared connection.
            _conn = Connection.GetConnection();
            // These name lists fix which keys the dictionary getters return, so each listed name
            // is present even when no row exists yet.
            _errorTypeNames = CreateErrorTypeNames();
            _supportedTypeNames = CreateSupportedTypeNames();
            _itemCounterTypeNames = CreateItemCounterTypeNames();
        }

        /// <summary>
        /// Clears all data in the counters. Best to use when starting a new scan
        /// or optimize.
        /// </summary>
        public void Clear()
        {
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM Counter";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "DELETE From CurrentJob";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "DELETE From ItemCounter";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Starts the scan/optimize deleting any previously set end time and setting the
        /// start time.
        /// </summary>
        /// <param name="nowProvider">Used to get the current date and time.</param>
        public void Start(INowProvider nowProvider)
        {
            // Keeps CurrentJob at a single row, which the UPDATEs and scalar SELECTs on that table
            // rely on.
            using (var cmd = _conn.CreateCommand())
            {
                // The "u" format gives a sortable UTC text ending in "Z", which
                // GetCurrentJobDateTime parses back with the invariant culture.
                string startDateTimeUtc = nowProvider.Now.ToUniversalTime()
                    .ToString("u", CultureInfo.InvariantCulture);
                // DateTime.MinValue stands for "not ended yet" until End overwrites it.
                string endDateTimeUtc = DateTime.MinValue.ToUniversalTime()
                    .ToString("u", CultureInfo.InvariantCulture);
                // The old row is removed before the insert so only one job row ever exists.
                cmd.CommandText = "DELETE FROM CurrentJob";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO CurrentJob (StartDateTime, EndDateTime) VALUES (@StartDateTime, @EndDateTime)";
                cmd.Parameters.AddWithValue("@StartDateTime", startDateTimeUtc);
                cmd.Parameters.AddWithValue("@EndDateTime", endDateTimeUtc);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Ends the scan/optimize setting the end time.
        /// </summary>
        /// <param name="nowProvider">Used to get the current date and time.</param>
        public void End(INowProvider nowProvider)
        {
            using (var cmd = _conn.CreateCommand())
            {
                string utcEndDateTime = nowProvider.Now.ToUniversalTime()
                    .ToString("u", CultureInfo.InvariantCulture);
                // Has no WHERE clause, so it sets the end time on every CurrentJob row; after
                // Start that is exactly one row. Before any Start it changes nothing.
                cmd.CommandText = "UPDATE CurrentJob SET EndDateTime = @EndDateTime";
                cmd.Parameters.AddWithValue("@EndDateTime", utcEndDateTime);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Throws if Start has never run, because there is no row to parse.
        /// </summary>
        public DateTime StartTime
        {
            get { return GetCurrentJobDateTime("StartDateTime"); }
        }

        public DateTime EndTime
        {
            get { return GetCurrentJobDateTime("EndDateTime"); }
        }

        /// <summary>
        /// Lists unsupported extensions, largest total size first, with the "Unsupported" prefix
        /// removed from each name. For example, the row "Unsupportedtxt" is reported as "txt".
        /// </summary>
        public IList<ITypeCounter> UnOptimizableTypes
        {
            get
            {
                var unOptimizableTypes = new List<ITypeCounter>();
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM Counter WHERE Name LIKE 'Unsupported%' ORDER BY TotalSize DESC";
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            unOptimizableTypes.Add(new TypeCounterDB(
                            Convert.ToString(reader["Name"]).Substring("Unsupported".Length),
                            Convert.ToInt64(reader["NumberOfFiles"]),
                            Convert.ToUInt64(reader["TotalSize"])));
                        }
                    }
                }

                return unOptimizableTypes;
            }
        }

        /// <summary>
        /// Returns one entry for every name in _errorTypeNames, looked up under the key "Error"
        /// plus that name. A missing row is reported as zero files and zero bytes.
        /// </summary>
        public IDictionary<string, ITypeCounter> SkippedErrorTypes
        {
            get
            {
                var errCounters = new Dictionary<string, ITypeCounter>();
                using (var cmd = _conn.CreateCommand())
                {
                    foreach (var errorTypeName in _errorTypeNames)
                    {
                        string name = "Error" + errorTypeName;
                        cmd.CommandText = "SELECT * FROM Counter WHERE Name=@Name";
                        cmd.Parameters.AddWithValue("@Name", name);
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                errCounters[errorTypeName] = new TypeCounterDB(
                                    errorTypeName,
                                    Convert.ToInt64(reader["NumberOfFiles"]),
                                    Convert.ToUInt64(reader["TotalSize"]));
                            }
                            else
                            {
                                // Enumerator.Count always has a value.
                                errCounters[errorTypeName] = new TypeCounterDB(
                                    errorTypeName,
                                    0,
                                    0);
                            }
                        }
                    }

                    return errCounters;
                }
            }
        }

        /// <summary>
        /// Returns one entry for every supported type name, read from the "SupportedNotSelected"
        /// plus type rows, with zeros where no row exists.
        /// </summary>
        public IDictionary<string, ITypeCounter> NotSelectedTypes
        {
            get
            {
                var notSelectedCounters = new Dictionary<string, ITypeCounter>();
                using (var cmd = _conn.CreateCommand())
                {
                    foreach (var supportedTypeName in _supportedTypeNames)
                    {
                        string name = "SupportedNotSelected" + supportedTypeName;
                        cmd.CommandText = "SELECT * FROM Counter WHERE Name=@Name";
                        cmd.Parameters.AddWithValue("@Name", name);
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                notSelectedCounters[supportedTypeName] = new TypeCounterDB(
                                    supportedTypeName,
                                    Convert.ToInt64(reader["NumberOfFiles"]),
                                    Convert.ToUInt64(reader["TotalSize"]));
                            }
                            else
                            {
                                // Enumerator.Count always has a value.
                                notSelectedCounters[supportedTypeName] = new TypeCounterDB(
                                    supportedTypeName,
                                    0,
                                    0);
                            }
                        }
                    }

                    return notSelectedCounters;
                }
            }
        }

        /// <summary>
        /// Updates the counter database.
        /// </summary>
        /// <param name="fileType">If fileType == NotOptimizable then this is an unsupported file type.</param>
        /// <param name="ext">only used with an unsupported fileType</param>
        /// <param name="fileSize">only used with an unsupported fileType</param>
        /// <param name="isOptimizable">only used with an supported fileType</param>
        public void Update(SupportedFileType.Type fileType, string ext, UInt64 fileSize, bool isOptimizable)
        {
            string fileTypeTag = fileType.ToString();
            UInt64 reclaimedSize = 0;

            if (SupportedFileType.Type.NoExtension != fileType)
            {
                string supportedKey = "Supported" + fileTypeTag;
                if (isOptimizable)
                {
                    UpdateOrInsertCounter(supportedKey, fileSize);
                }
                else
                {
                    UpdateOrInsertSkippedCounter(supportedKey, fileSize);
                }

                // Recomputes ReclaimedSize from the row's running totals rather than adding to it,
                // so it always reflects everything counted so far.
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT TotalSize, SkippedSize FROM Counter WHERE Name = @Name";
                    cmd.Parameters.AddWithValue("@Name", supportedKey);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // For example, with TotalSize 1000, SkippedSize 200 and a 30 percent
                            // estimate, the value is 800 * 30 / 100 = 240.
                            reclaimedSize = (UInt64)((Convert.ToInt64(reader["TotalSize"]) - Convert.ToInt64(reader["SkippedSize"])) * _estimatedReduction.GetPercentageReduction(fileType)) / 100;
                        }
                    }
                    cmd.CommandText = "UPDATE Counter SET ReclaimedSize = @ReclaimedSize WHERE Name = @Name";
                    cmd.Parameters.AddWithValue("@ReclaimedSize", reclaimedSize);
                    cmd.Parameters.AddWithValue("@Name", supportedKey);
                    cmd.ExecuteNonQuery();
                }
            }
            else
            {
                string extensionName = GetCanonicalExtension(ext);
                string key = "Unsupported" + extensionName;
                UpdateOrInsertCounter(key, fileSize);
            }
        }

        /// <summary>
        /// Adds up ReclaimedSize over every Counter row. COALESCE gives 0 for an empty table
        /// instead of a null that could not be converted.
        /// </summary>
        public void TotalReduction(out UInt64 totalReduction)
        {
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = "SELECT COALESCE(SUM(ReclaimedSize),0) AS ReclaimedSize FROM Counter";
                totalReduction = Convert.ToUInt64(cmd.ExecuteScalar());
            }
        }

        public IOptTypeCounter ExcelCount
        {
            get { return GetOptTypeCount(SupportedFileType.Type.Excel); }
        }

        public IOptTypeCounter JPEGCount
        {
            get { return GetOptTypeCount(SupportedFileType.Type.JPEG); }
        }

        public IOptTypeCounter PDFCount
        {
            get { return GetOptTypeCount(SupportedFileType.Type.PDF); }
        }

        public IOptTypeCounter PowerPointCount
        {
            get { return GetOptTypeCount(SupportedFileType.Type.PowerPoint); }
        }

        public IOptTypeCounter TIFFCount
        {
            get { return GetOptTypeCount(SupportedFileType.Type.TIFF); }
        }

        public IOptTypeCounter WordCount
        {
            get { return GetOptTypeCount(SupportedFileType.Type.Word); }
        }

        public IOptTypeCounter ZipCount
        {
            get { return GetOptTypeCount(SupportedFileType.Type.ZIP); }
        }

        /// <summary>
        /// Returns a counter with all fields zero when the type has never been recorded.
        /// </summary>
        private IOptTypeCounter GetOptTypeCount(SupportedFileType.Type fileType)
        {
            string fileTypeTag = fileType.ToString();
            using (var cmd = _conn.CreateCommand())
            {
                string key = "Supported" + fileTypeTag;
                cmd.CommandText = "SELECT * FROM Counter WHERE Name=@Name";
                cmd.Parameters.AddWithValue("@Name", key);
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return new OptTypeCounterDB(fileTypeTag,
                            Convert.ToInt64(reader["NumberOfFiles"]),
                            Convert.ToUInt64(reader["TotalSize"]),
                            Convert.ToUInt64(reader["ReclaimedSize"]),
                            Convert.ToUInt64(reader["SkippedSize"]),
                            Convert.ToInt64(reader["SkippedCount"]));
                    }
                    else
                    {
                        return new OptTypeCounterDB(fileTypeTag, 0, 0, 0, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Counts skipped files only through the "Error" rows, where each failure is recorded under
        /// its error code.
        /// </summary>
        public ITypeCounter SkippedCount
        {
            get
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT COALESCE(SUM(SkippedCount),0) AS SkippedCount, COALESCE(SUM(SkippedSize),0) AS SkippedSize FROM Counter WHERE Name LIKE 'Error%'";
                    using (var reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        return new TypeCounterDB("Skipped", Convert.ToInt64(reader["SkippedCount"]),
                            Convert.ToUInt64(reader["SkippedSize"]));
                    }
                }
            }
        }

        /// <summary>
        /// LIKE 'Supported%' also matches the "SupportedNotSelected" rows, so those files are
        /// included in this sum.
        /// </summary>
        public ITypeCounter SupportedCount
        {
            get
            {
                return SumCountersWithPrefix("Supported", "SupportedCount");
            }
        }

        /// <summary>
        /// Leaves out the "Error" rows because each of those files is already counted under a
        /// Supported or SupportedNotSelected row. Counting both would report the file twice.
        /// </summary>
        public ITypeCounter TotalCount
        {
            get
            {
                return SumCountersWithoutPrefix("Error", "TotalCount");
            }
        }

        private ITypeCounter SumCountersWithoutPrefix(string prefix, string counterName)
        {
            string sql = "SELECT COALESCE(SUM(NumberOfFiles),0) AS NumberOfFiles, COALESCE(SUM(TotalSize),0) AS TotalSize FROM Counter WHERE Name NOT LIKE @Pattern";
            return SumCountersFromSql(sql, prefix, counterName);
        }

        private ITypeCounter SumCountersWithPrefix(string prefix, string counterName)
        {
            string sql = "SELECT COALESCE(SUM(NumberOfFiles),0) AS NumberOfFiles, COALESCE(SUM(TotalSize),0) AS TotalSize FROM Counter WHERE Name LIKE @Pattern";
            return SumCountersFromSql(sql, prefix, counterName);
        }

        /// <summary>
        /// An aggregate always yields exactly one row, so one Read is enough. COALESCE turns the
        /// sum over no rows into 0.
        /// </summary>
        private ITypeCounter SumCountersFromSql(string sql, string prefix, string counterName)
        {
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@Pattern", prefix + "%");
                using (var reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    return new TypeCounterDB(
                        counterName,
                        Convert.ToInt64(reader["NumberOfFiles"]),
                        Convert.ToUInt64(reader["TotalSize"]));
                }
            }
        }

        public ITypeCounter UnsupportedCount
        {
            get
            {
                return SumCountersWithPrefix("Unsupported", "UnsupportedCount");
            }
        }

        public ITypeCounter NotSelected
        {
            get
            {
                return SumCountersWithPrefix("SupportedNotSelected", "NotSelected");
            }
        }

        public ReportStatus Status
        {
            get
            {
                // Reads the report status from the single CurrentJob row.
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT ReportStatus FROM CurrentJob";
                    // With no job row the scalar is null, and Convert.ToInt32 turns that into 0.
                    object queryResult = cmd.ExecuteScalar();
                    int reportStatus = Convert.ToInt32(queryResult);
                    // Rejects both a missing job row and the NotStarted value, so callers must set
                    // a status before reading it.
                    if (null == queryResult || (int)ReportStatus.NotStarted == reportStatus)
                    {
                        throw new InvalidOperationException("Cannot get ReportStatus until it has been set to a valid value.");
                    }
                    return (ReportStatus)reportStatus;
                }
            }
            set
            {
                using (var cmd = _conn.CreateCommand())
                {
                    // Has no WHERE clause and changes nothing until Start has inserted the job
                    // row.
                    cmd.CommandText = "UPDATE CurrentJob SET ReportStatus = @ReportStatus";
                    cmd.Parameters.AddWithValue("@ReportStatus", (int)value);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// NoExtension routes this call to the Unsupported counter for the extension. A zero
        /// optimized size together with NoError means no error row is written.
        /// </summary>
        public void OptUnsupportedUpdate(string ext, UInt64 fileSize)
        {
            UInt64 optFileSize = 0;
            ErrorCode errorCode = ErrorCode.NoError;
            SupportedFileType.Type unsupportedFileType = SupportedFileType.Type.NoExtension;
            OptUpdate(unsupportedFileType, ext, fileSize, optFileSize, errorCode);
        }

        /// <summary>
        /// A successful update needs optFileSize above zero. With zero, OptUpdate records nothing
        /// for the supported type.
        /// </summary>
        public void OptSuccessUpdate(SupportedFileType.Type fileType, string ext, UInt64 fileSize, UInt64 optFileSize)
        {
            var errorCode = ErrorCode.NoError;
            OptUpdate(fileType, ext, fileSize, optFileSize, errorCode);
        }

        /// <summary>
        /// The error code must not be NoError, or OptUpdate records nothing at all.
        /// </summary>
        public void OptFailureUpdate(SupportedFileType.Type fileType, string ext, UInt64 fileSize, ErrorCode errorCode)
        {
            UInt64 optFileSize = 0;
            OptUpdate(fileType, ext, fileSize, optFileSize, errorCode);
        }

        /// <summary>
        /// The same file goes into both the per-type row and the "ErrorSupportedNotSelected" row.
        /// TotalCount excludes the Error row, so the file is counted only once there.
        /// </summary>
        public void OptNotSelectedUpdate(SupportedFileType.Type fileType, string ext, UInt64 fileSize)
        {
            string fileTypeTag = fileType.ToString();
            UpdateOrInsertCounter("SupportedNotSelected" + fileTypeTag, fileSize);

            UpdateOrInsertCounter("ErrorSupportedNotSelected", fileSize);
        }

        /// <summary>
        /// Common code to update a counter for any optimization. You aggregate successful and
        /// failed optimizations in that the full size is accumulated in the "Supported" xxx extensions.
        /// However you also track the reclaimed size which both successful and failed update to
        /// zero. Also you track the error counts (including skipped files with a count
        /// less than that of supported files).
        /// With unsupported files the reclaim counts and error counts are zero.
        /// With failed and unsupported optimizations the optFileSize is session.OptFileSize = 0.
        /// With successful optimizations the optFileSize is session.OptFileSize != 0.
        /// </summary>
        /// <param name="fileType">if fileType == NotOptimizable</param> then its an unsupported or failed file)
        /// <param name="ext">only used if ext is an unsupported file type)</param>
        /// <param name="fileSize">session.FileSize</param>
        /// <param name="optFileSize">session.OptFileSize</param>
        /// <param name="errorCode">Specifies whether an error occurred.</param>
        private void OptUpdate(SupportedFileType.Type fileType, string ext, ulong fileSize, ulong optFileSize, ErrorCode errorCode)
        {
            string fileTypeTag = fileType.ToString();
            // A supported type with optFileSize above zero and NoError counts as optimized. With a
            // zero size and an error it counts as skipped. Any other combination changes no
            // counter.
            if (SupportedFileType.Type.NoExtension != fileType)
            {
                if (optFileSize > 0 && ErrorCode.NoError == errorCode)
                {
                    UpdateOrInsertOptimizedCounter(fileType, fileSize, optFileSize);
                }
                else if (0 == optFileSize && ErrorCode.NoError != errorCode)
                {
                    UpdateOrInsertSkippedCounter("Supported" + fileTypeTag, fileSize);
                }
            }
            else
            {
                string extensionName = GetCanonicalExtension(ext);
                UpdateOrInsertCounter("Unsupported" + extensionName, fileSize);
            }

            // Record number of errors by type.
            // For example: there could now be ErrorJpegOpenFailed total errors
            // or ErrorEncrypted.
            if (0 == optFileSize && ErrorCode.NoError != errorCode)
            {
                UpdateOrInsertSkippedCounter("Error" + errorCode.ToString(), fileSize);
            }
        }

        /// <summary>
        /// Adds one item per call, together with its size and its attachment totals, to the row for
        /// that item type.
        /// </summary>
        public void UpdateItemCounter(
            ItemCounterType.Type itemType,
            ulong fileSize,
            long attachmentCount,
            ulong attachmentSize)
        {
            string name = itemType.ToString();
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = @"UPDATE ItemCounter SET 
                        ItemCount = ItemCount + 1, 
                        ItemSize = ItemSize + @ItemSize,
                        AttachmentCount = AttachmentCount + @AttachmentCount,
                        AttachmentSize = AttachmentSize + @AttachmentSize
                        WHERE Name = @Name";
                cmd.Parameters.AddWithValue("@Name", name);
                cmd.Parameters.AddWithValue("@ItemSize", fileSize);
                cmd.Parameters.AddWithValue("@AttachmentCount", attachmentCount);
                cmd.Parameters.AddWithValue("@AttachmentSize", attachmentSize);
                cmd.ExecuteNonQuery();
                
                // CHANGES() reports how many rows the last statement changed on this connection. A
                // result of 0 means the row does not exist yet and must be inserted.
                cmd.CommandText = "SELECT CHANGES()";
                int rowsChanged = Convert.ToInt32(cmd.ExecuteScalar());
                if (0 == rowsChanged)
                {
                    cmd.CommandText = "INSERT INTO ItemCounter (Name, ItemCount, ItemSize, AttachmentCount, AttachmentSize) VALUES (@Name, 1, @ItemSize, @AttachmentCount, @AttachmentSize)";
                    cmd.Parameters.AddWithValue("@Name", name);
                    cmd.Parameters.AddWithValue("@ItemSize", fileSize);
                    cmd.Parameters.AddWithValue("@AttachmentCount", attachmentCount);
                    cmd.Parameters.AddWithValue("@AttachmentSize", attachmentSize);
                    cmd.ExecuteNonQuery();                    
                }
            }
        }

        /// <summary>
        /// Returns an entry for each name in _itemCounterTypeNames, with zeros where no row exists.
        /// </summary>
        public IDictionary<string, ITypeItemCounter> ItemCounterTypes
        {
            get
            {
                var itemTypeCounters = new Dictionary<string, ITypeItemCounter>();
                using (var cmd = _conn.CreateCommand())
                {
                    foreach (var name in _itemCounterTypeNames)
                    {
                        cmd.CommandText = "SELECT * FROM ItemCounter WHERE Name=@Name";
                        cmd.Parameters.AddWithValue("@Name", name);
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                itemTypeCounters[name] = new TypeItemCounterDB(
                                    name,
                                    Convert.ToInt64(reader["ItemCount"]),
                                    Convert.ToUInt64(reader["ItemSize"]),
                                    Convert.ToInt64(reader["AttachmentCount"]),
                                    Convert.ToUInt64(reader["AttachmentSize"]));
                            }
                            else
                            {
                                itemTypeCounters[name] = new TypeItemCounterDB(
                                    name,
                                    0,
                                    0,
                                    0,
                                    0);
                            }
                        }
                    }

                    return itemTypeCounters;
                }
            }
        }

        public ITypeItemCounter TotalItemCount
        {
            get
            {
                // Sums only ItemCounter rows whose names begin with "items".
                const string name = "itemsTotal";
                const string prefix = "items";

                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT COALESCE(SUM(ItemCount),0) AS ItemCount, COALESCE(SUM(ItemSize),0) AS ItemSize, " +
                          " COALESCE(SUM(AttachmentCount), 0) AS AttachmentCount, COALESCE(SUM(AttachmentSize), 0) AS AttachmentSize " +
                          " FROM ItemCounter WHERE Name LIKE @Pattern";
                    cmd.Parameters.AddWithValue("@Pattern", prefix + "%");
                    using (var reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        return new TypeItemCounterDB(
                            name,
                            Convert.ToInt64(reader["ItemCount"]),
                            Convert.ToUInt64(reader["ItemSize"]),
                            Convert.ToInt64(reader["AttachmentCount"]),
                            Convert.ToUInt64(reader["AttachmentSize"]));
                    }
                }
            }
        }

        /// <summary>
        /// The column name is placed directly into the SQL text. Only the fixed names from
        /// StartTime and EndTime are passed in.
        /// </summary>
        private DateTime GetCurrentJobDateTime(string fieldName)
        {
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = string.Format("SELECT {0} FROM CurrentJob", fieldName);
                return DateTime.Parse(Convert.ToString(cmd.ExecuteScalar()), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Strips one leading dot, so ".pdf" becomes "pdf". A null or empty extension maps to
        /// "FileTypeNoExtension".
        /// </summary>
        private static string GetCanonicalExtension(string ext)
        {
            string extensionName = "FileTypeNoExtension";
            if (!String.IsNullOrEmpty(ext))
            {
                if (ext.StartsWith("."))
                {
                    // Strip "." is added to support ZIP reports. but let's strip it all the time now
                    extensionName = ext.Substring(1);
                }
                else
                {
                    // This should really never happen, but catch the case here.
                    extensionName = ext;
                }
            }
            return extensionName;
        }

        /// <summary>
        /// Update the requested counter. If the counter is does not exists, then create it.
        /// </summary>
        /// <param name="counterName">Name of the counter.</param>
        /// <param name="fileSize">Size of the file.</param>
        private void UpdateOrInsertCounter(string counterName, ulong fileSize)
        {
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = "UPDATE Counter SET NumberOfFiles = NumberOfFiles + 1, TotalSize = TotalSize + @FileSize WHERE Name = @Name";
                cmd.Parameters.AddWithValue("@FileSize", fileSize);
                cmd.Parameters.AddWithValue("@Name", counterName);
                cmd.ExecuteNonQuery();
                cmd.CommandText = "SELECT CHANGES()";
                int rowsChanged = Convert.ToInt32(cmd.ExecuteScalar());
                if (0 == rowsChanged)
                {
                    cmd.CommandText = "INSERT INTO Counter (Name, NumberOfFiles, TotalSize) VALUES (@Name, 1, @FileSize)";
                    cmd.Parameters.AddWithValue("@Name", counterName);
                    cmd.Parameters.AddWithValue("@FileSize", fileSize);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Adds to ReclaimedSize the bytes saved by this file. For example, a file of 500 bytes
        /// optimized to 300 adds 200.
        /// </summary>
        private void UpdateOrInsertOptimizedCounter(SupportedFileType.Type fileType, ulong fileSize, ulong optFileSize)
        { 
            string counterName = "Supported" + fileType.ToString();
            using (var cmd = _conn.CreateCommand())
            {
                // Unsigned subtraction: an optimized size larger than the original size wraps
                // around instead of going negative.
                var reclaimedSize = fileSize - optFileSize;
                cmd.CommandText = "UPDATE Counter SET NumberOfFiles = NumberOfFiles + 1, TotalSize = TotalSize + @FileSize, ReclaimedSize = ReclaimedSize + @ReclaimedSize WHERE Name = @Name";
                cmd.Parameters.AddWithValue("@FileSize", fileSize);
                cmd.Parameters.AddWithValue("@ReclaimedSize", reclaimedSize);
                cmd.Parameters.AddWithValue("@Name", counterName);
                cmd.ExecuteNonQuery();
                cmd.CommandText = "SELECT CHANGES()";
                int rowsChanged = Convert.ToInt32(cmd.ExecuteScalar());
                if (0 == rowsChanged)
                {
                    cmd.CommandText = "INSERT INTO Counter (Name, NumberOfFiles, TotalSize, ReclaimedSize) VALUES (@Name, 1, @FileSize, @ReclaimedSize)";
                    cmd.Parameters.AddWithValue("@Name", counterName);
                    cmd.Parameters.AddWithValue("@FileSize", fileSize);
                    cmd.Parameters.AddWithValue("@ReclaimedSize", reclaimedSize);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Counts the file in the row's overall totals and also in its skipped count and skipped
        /// size. Update subtracts SkippedSize before estimating the reclaimed space.
        /// </summary>
        private void UpdateOrInsertSkippedCounter(string counterName, UInt64 fileSize)
        {
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = "UPDATE Counter SET NumberOfFiles = NumberOfFiles + 1, TotalSize = TotalSize + @FileSize, SkippedSize = SkippedSize + @FileSize, SkippedCount = SkippedCount + 1 WHERE Name = @Name";
                cmd.Parameters.AddWithValue("@FileSize", fileSize);
                cmd.Parameters.AddWithValue("@Name", counterName);
                cmd.ExecuteNonQuery();
                cmd.CommandText = "SELECT CHANGES()";
                int rowsChanged = Convert.ToInt32(cmd.ExecuteScalar());
                if (0 == rowsChanged)
                {
                    cmd.CommandText = "INSERT INTO Counter (Name, NumberOfFiles, TotalSize, SkippedSize, SkippedCount) VALUES (@Name, 1, @FileSize, @FileSize, 1)";
                    cmd.Parameters.AddWithValue("@Name", counterName);
                    cmd.Parameters.AddWithValue("@FileSize", fileSize);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// These names must match the ErrorCode names used after the "Error" prefix in OptUpdate,
        /// or their counts read as zero.
        /// </summary>
        private List<string> CreateErrorTypeNames()
        {
            return new List<string>
            {
                "AlreadyOptimized",
                "CannotReduce",
                "SupportedNotSelected",
                "Encrypted",
                "JPEGFailsCriteria",
                "UnknownError",
                "UnsupportedType",
                "FileInUse",
                "OldOfficeVersion",
                "TaggingFailed",
                "Unparsable",
                "FastSaved",
                "PDFError",
                "PipeError",
                "PDFSubset",
                "FutureVersion",
                "OutOfSpace",
                "NotSavedByOffice",
                "UnsupportedTIFFFile",
                "UnsupportedTIFFTags"
            };
        }

        /// <summary>
        /// These names must match SupportedFileType.Type names, because rows are keyed by the
        /// enum's ToString.
        /// </summary>
        private List<string> CreateSupportedTypeNames()
        {
            return new List<string>
            {
                "PowerPoint",
                "Word",
                "Excel",
                "PDF",
                "JPEG",
                "ZIP",
                "TIFF"
            };
        }
        private List<string> CreateItemCounterTypeNames()
        {
            var names = new List<string>
            {
                ItemCounterType.Type.Files.ToString(),
                ItemCounterType.Type.Folders.ToString(),
                ItemCounterType.Type.MAPI.ToString(),
                ItemCounterType.Type.PublicFolders.ToString(),
                ItemCounterType.Type.X400.ToString(),
                ItemCounterType.Type.Exchange.ToString(),
            };
            return names;
        }
    }
}
