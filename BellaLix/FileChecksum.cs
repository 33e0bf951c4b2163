using System;
using System.Security.Cryptography;
using System.IO;
using Microsoft.Exchange.WebServices.Data;

namespace BellaLix
{
    public class FileChecksum
    {
        byte[] _checksum;

        /// <summary>
        /// Loads the attachment content to the given path first, then hashes that file, so the path
        /// must be writable.
        /// </summary>
        public FileChecksum(FileAttachment fileAttach, string strTempFilePath)
        {
            fileAttach.Load(strTempFilePath);
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(strTempFilePath))
                {
                    _checksum = md5.ComputeHash(stream);
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Bytes are written as decimal values each followed by a space, e.g. "12 255 0 ".
        /// </summary>
        public override string ToString()
        {
            string ret = "";

            foreach (var byteVal in _checksum)
            {
                ret += String.Format("{0} ", byteVal);
            }
            return ret;
        }
    }
}
