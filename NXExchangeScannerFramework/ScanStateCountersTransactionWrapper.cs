using System;
using System.Data.SQLite;
using NXExchangeShared.SQLiteDB;
using SharedCS;
using SharedCS.Counters;
using System.Collections.Generic;

namespace NXExchangeScannerFramework
{
	/// <summary>
	/// Wraps a counters object so that every write runs inside a single SQLite transaction. The
	/// transaction is opened lazily on the first write and committed only by Commit.
	/// </summary>
	class ScanStateCountersTransactionWrapper : IScanStateCountersBase, IDisposable
	{
		private SQLiteTransaction _trans;
		private IScanStateCountersBase _inner;

		public ScanStateCountersTransactionWrapper(IScanStateCountersBase inner)
		{
			_inner = inner;
			// Reads never open a transaction, so an object used only for reads touches the
			// database state not at all.
			_trans = null;	// do not create extra transaction when it is not going to be used later
		}

		/// <summary>
		/// Does nothing if no write happened. After a commit the transaction object stays set, so
		/// it is disposed later.
		/// </summary>
		public void Commit()
		{
			// only commit, when this object actually used a transaction
			// (e.g. it ran actual queries), otherwise it is an overhead
			if (_trans != null)
			{
				_trans.Commit();
			}
		}

		/// <summary>
		/// Every mutating member calls this before handing the call to the inner object, so all
		/// writes share one transaction. Connection comes from outside this wrapper.
		/// </summary>
		private void EnsureTransaction()
		{
			// create transaction when there is no one
			if (_trans == null)
			{
				_trans = Connection.BeginTransaction();
			}
		}

		#region IScanStateCountersBase Members

		public void Clear()
		{
			EnsureTransaction();
			_inner.Clear();
		}

		public void Start(INowProvider nowProvider)
		{
			EnsureTransaction();
			_inner.Start(nowProvider);
		}

		public void End(INowProvider nowProvider)
		{
			EnsureTransaction();
			_inner.End(nowProvider);
		}

		public DateTime StartTime
		{
			get { return _inner.StartTime; }
		}

		public DateTime EndTime
		{
			get { return _inner.EndTime; }
		}

		public IList<ITypeCounter> UnOptimizableTypes
		{
			get { return _inner.UnOptimizableTypes; }
		}

		public IDictionary<string, ITypeCounter> SkippedErrorTypes
		{
			get { return _inner.SkippedErrorTypes; }
		}

		public IDictionary<string, ITypeCounter> NotSelectedTypes
		{
			get { return _inner.NotSelectedTypes; }
		}

		public IDictionary<string, ITypeItemCounter> ItemCounterTypes
		{
			get { return _inner.ItemCounterTypes; }
		}

		public void Update(SupportedFileType.Type fileType, string ext, UInt64 fileSize, bool isOptimizable)
		{
			EnsureTransaction();
			_inner.Update(fileType, ext, fileSize, isOptimizable);
		}

		/// <summary>
		/// Reads straight through without a transaction, because the value is only used for
		/// progress display.
		/// </summary>
		public void TotalReduction(out UInt64 totalReduction)
		{
			// this function is used to show progress to the user and not to show in the reports
			// just skip deadlock protection in this situation
			_inner.TotalReduction(out totalReduction);
		}

		public IOptTypeCounter ExcelCount
		{
			get { return _inner.ExcelCount; }
		}

		public IOptTypeCounter JPEGCount
		{
			get { return _inner.JPEGCount; }
		}

		public IOptTypeCounter PDFCount
		{
			get { return _inner.PDFCount; }
		}

		public IOptTypeCounter PowerPointCount
		{
			get { return _inner.PowerPointCount; }
		}

		public IOptTypeCounter WordCount
		{
			get { return _inner.WordCount; }
		}

		public IOptTypeCounter ZipCount
		{
			get { return _inner.ZipCount; }
		}

		public IOptTypeCounter TIFFCount
		{
			get { return _inner.TIFFCount; }
		}

		public ITypeCounter SkippedCount
		{
			get { return _inner.SkippedCount; }
		}

		public ITypeCounter SupportedCount
		{
			get { return _inner.SupportedCount; }
		}

		public ITypeCounter TotalCount
		{
			get { return _inner.TotalCount; }
		}

		public ITypeCounter UnsupportedCount
		{
			get { return _inner.UnsupportedCount; }
		}

		public ITypeCounter NotSelected
		{
			get { return _inner.NotSelected; }
		}

		public ITypeItemCounter TotalItemCount
		{
			get { return _inner.TotalItemCount; }
		}

		/// <summary>
		/// Setting Status is a write, so it goes into the transaction. Reading it does not.
		/// </summary>
		public ReportStatus Status
		{
			get { return _inner.Status; }
			set
			{
				EnsureTransaction();
				_inner.Status = value;
			}
		}

		public void OptUnsupportedUpdate(string ext, UInt64 fileSize)
		{
			EnsureTransaction();
			_inner.OptUnsupportedUpdate(ext, fileSize);
		}

		public void OptSuccessUpdate(SupportedFileType.Type fileType, string ext, UInt64 fileSize, UInt64 optFileSize)
		{
			EnsureTransaction();
			_inner.OptSuccessUpdate(fileType, ext, fileSize, optFileSize);
		}

		public void OptFailureUpdate(SupportedFileType.Type fileType, string ext, UInt64 fileSize, ErrorCodes.ErrorCode errorCode)
		{
			EnsureTransaction();
			_inner.OptFailureUpdate(fileType, ext, fileSize, errorCode);

		}

		public void OptNotSelectedUpdate(SupportedFileType.Type fileType, string ext, UInt64 fileSize)
		{
			EnsureTransaction();
			_inner.OptNotSelectedUpdate(fileType, ext, fileSize);
		}

		public void UpdateItemCounter(ItemCounterType.Type itemType, UInt64 fileSize, Int64 attachmentCount, UInt64 attachmentSize)
		{
			EnsureTransaction();
			_inner.UpdateItemCounter(itemType, fileSize, attachmentCount, attachmentSize);
		}

		#endregion

		#region IDisposable Members

		~ScanStateCountersTransactionWrapper()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}

		/// <summary>
		/// Implemented explicitly, so callers must dispose through IDisposable, for example with a
		/// using block.
		/// </summary>
		void IDisposable.Dispose()
		{
			// Take yourself off the Finalization queue 
			// to prevent finalization code for this object
			// from executing a second time.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool _disposed;

		// Dispose(bool disposing) executes in two distinct scenarios.
		// If disposing equals true, the method has been called directly
		// or indirectly by a user's code. Managed and unmanaged resources
		// can be disposed.
		// If disposing equals false, the method has been called by the 
		// runtime from inside the finalizer and you should not reference 
		// other objects. Only unmanaged resources can be disposed.
		private void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if (!this._disposed)
			{
				// If disposing equals true, dispose all managed 
				// and unmanaged resources.
				if (disposing && _trans != null)
				{
					_trans.Dispose();
					_trans = null;
				}
			}
			// Set even when the finalizer runs, so any later Dispose call does nothing.
			_disposed = true;
		}

		#endregion
	}
}
