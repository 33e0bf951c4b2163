using System;
using System.Collections.Generic;
using System.IO;

using NXExchangeShared.Scanner;
using SharedCS;

namespace BellaLix
{
    //class to hide all the logic associated with getting temporary file paths and also dealing with cleaning them up when the class is disposed
    public class TempFileManager : IDisposable
    {
        #region Private members

        private bool _disposed = false;
        private IContextInfo _context;
        private bool _useZipTempFile = false;
        private List<string> _tempFilePaths = new List<string>();

        #endregion

        #region Constructor/Destructor

        public TempFileManager(IContextInfo context)
        {
            _context = context;
        }

        ~TempFileManager()
        {
            Dispose(false);
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The guard makes a second Dispose a no-op, so a finaliser run after an explicit Dispose
        /// deletes nothing twice.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                DeleteExistingTempFiles();
            }
            _disposed = true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A file that cannot be deleted is logged and skipped, so one locked file does not stop
        /// the rest being removed.
        /// </summary>
        private void DeleteExistingTempFiles()
        {
            foreach (string tempFile in _tempFilePaths)
            {
                if (!string.IsNullOrEmpty(tempFile) && File.Exists(tempFile))
                {
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch (Exception e)
                    {
                        NXLogger.LogException(e, false, string.Format("Failed to delete temp file {0}", tempFile), _context.ToString());
                    }
                }
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// The empty file made by Path.GetTempFileName is kept, so the caller gets an existing
        /// zero-byte file to write into.
        /// </summary>
        public string GetInFileTempPath()
        {
            bool keepFileAfterCreation = true;
            return GetTempFilePath(keepFileAfterCreation);
        }

        /// <summary>
        /// The empty file is deleted straight away, so the path names a file that does not yet
        /// exist for the output to be created at.
        /// </summary>
        public string GetOutFileTempPath()
        {
            bool keepFileAfterCreation = false;
            return GetTempFilePath(keepFileAfterCreation);
        }

        /// <summary>
        /// The flag only affects the next GetTempFilePath call, which clears it again.
        /// </summary>
        public string GetZipInFileTempPath()
        {
            bool keepFileAfterCreation = true;
            _useZipTempFile = true;
            return GetTempFilePath(keepFileAfterCreation);
        }

        /// <summary>
        /// In zip mode both the created ".tmp" file and the ".zip" path are tracked; the ".zip"
        /// path never exists yet, so the delete below has nothing to remove.
        /// </summary>
        private string GetTempFilePath(bool keepFileAfterCreation)
        {
            string tempFile = Path.GetTempFileName();

            //want to point to the zip file so add extension if wanted
            if (_useZipTempFile)
            {
                _tempFilePaths.Add(tempFile); //add temp file so that we delete the .tmp file eventually
                tempFile = tempFile + ".zip";
                _useZipTempFile = false;
            }

            if (!keepFileAfterCreation && File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }

            //add temp file to our paths list so we can delete it later
            _tempFilePaths.Add(tempFile);

            return tempFile;
        }
        #endregion
    }
}
