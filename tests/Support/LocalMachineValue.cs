using System;
using Microsoft.Win32;

namespace BackEnd.Tests.Support
{
    /// <summary>
    /// Sets (or, for null, removes) one value under HKLM until disposed, then restores it; a key it had to
    /// create is deleted again. Mono keeps HKLM under /etc/mono/registry (writable as root).
    /// </summary>
    public sealed class LocalMachineValue : IDisposable
    {
        private readonly string _key;
        private readonly string _name;
        private readonly object _old;
        private readonly bool _created;

        public LocalMachineValue(string key, string name, object value)
        {
            _key = key;
            _name = name;
            _created = Registry.LocalMachine.OpenSubKey(key) == null;
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                _old = k.GetValue(name);
                Set(k, value);
            }
        }

        private void Set(RegistryKey k, object value)
        {
            if (value == null)
            {
                k.DeleteValue(_name, false);
            }
            else
            {
                k.SetValue(_name, value);
            }
        }

        public void Dispose()
        {
            if (_created)
            {
                Registry.LocalMachine.DeleteSubKeyTree(_key);
                return;
            }
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(_key))
            {
                Set(k, _old);
            }
        }
    }
}
