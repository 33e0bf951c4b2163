using System;
using Microsoft.Win32;

namespace SharedCS.Configuration
{
    /// <summary>
    /// Reads values of one registry key (null when the key is missing).
    /// </summary>
    public class RegistryReader : IDisposable
    {
        private readonly RegistryKey _key;

        public RegistryReader(RegistryKey root, string subKeyPath)
        {
            _key = root.OpenSubKey(subKeyPath);
        }

        /// <summary>
        /// The DWORD value, or the default when the key or value is missing or of another kind.
        /// </summary>
        public int ReadIntValue(string name, int defaultValue)
        {
            object value = null == _key ? null : _key.GetValue(name);
            return value is int ? (int)value : defaultValue;
        }

        public void Dispose()
        {
            if (null != _key)
            {
                _key.Dispose();
            }
        }
    }
}
