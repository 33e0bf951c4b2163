using System;
using System.Collections.Generic;

namespace SharedCS.Counters
{
    /// <summary>
    /// The counters of one scan or optimise run: files by type, errors, items, times and status.
    /// </summary>
    public interface IScanStateCountersBase
    {
        void Clear();
        void Start(INowProvider nowProvider);
        void End(INowProvider nowProvider);
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        IList<ITypeCounter> UnOptimizableTypes { get; }
        IDictionary<string, ITypeCounter> SkippedErrorTypes { get; }
        IDictionary<string, ITypeCounter> NotSelectedTypes { get; }
        IDictionary<string, ITypeItemCounter> ItemCounterTypes { get; }
        void Update(SupportedFileType.Type fileType, string ext, UInt64 fileSize, bool isOptimizable);
        void TotalReduction(out UInt64 totalReduction);
        IOptTypeCounter ExcelCount { get; }
        IOptTypeCounter JPEGCount { get; }
        IOptTypeCounter PDFCount { get; }
        IOptTypeCounter PowerPointCount { get; }
        IOptTypeCounter WordCount { get; }
        IOptTypeCounter ZipCount { get; }
        IOptTypeCounter TIFFCount { get; }
        ITypeCounter SkippedCount { get; }
        ITypeCounter SupportedCount { get; }
        ITypeCounter TotalCount { get; }
        ITypeCounter UnsupportedCount { get; }
        ITypeCounter NotSelected { get; }
        ITypeItemCounter TotalItemCount { get; }
        ReportStatus Status { get; set; }
        void OptUnsupportedUpdate(string ext, UInt64 fileSize);
        void OptSuccessUpdate(SupportedFileType.Type fileType, string ext, UInt64 fileSize, UInt64 OptFileSize);
        void OptFailureUpdate(SupportedFileType.Type fileType, string ext, UInt64 fileSize, ErrorCodes.ErrorCode errorCode);
        void OptNotSelectedUpdate(SupportedFileType.Type fileType, string ext, UInt64 fileSize);
        void UpdateItemCounter(ItemCounterType.Type itemType, UInt64 fileSize, Int64 attachmentCount, UInt64 attachmentSize);
    }
}
