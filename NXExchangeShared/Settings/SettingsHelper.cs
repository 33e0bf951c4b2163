/*
 * Copies the minimum JPEG pixel size from a fixed key in the local machine registry into a mutable
 * settings cache. The read passes the Exchange-specific default to the reader, and negative values
 * are raised to zero, e.g. a stored -5 becomes 0. GetRegistryReader opens that key, and the caller
 * must dispose the reader it returns.
 */
using SharedCS.Configuration;
using Microsoft.Win32;
using SharedCS.FileTypes;
using NXExchangeShared.SQLiteDB;
// Important. Do not add Counter or you will have a COM clash!

namespace NXExchangeShared.Settings
{
    public class SettingsHelper
    {
        public static void CopyAppConfigPropertiesToDB(SharedCS.Settings.ISettingsValuesMutable settingsCache)
        {
            using (RegistryReader reader = GetRegistryReader())
            {
                {
                    int jpegMinPixelSize = reader.ReadIntValue("JPEG file min pixel size", ExchangeSpecificDefaultValues.JPEGMinPixelSize);
                    jpegMinPixelSize = jpegMinPixelSize < 0 ? 0 : jpegMinPixelSize;
                    settingsCache.JPEGMinPixelSize = jpegMinPixelSize;
                }
            }
        }

        public static RegistryReader GetRegistryReader()
        {
            return new RegistryReader(Registry.LocalMachine, "SOFTWARE\\Valmeria\\NXPowerLite for Microsoft Exchange\\v6");
        }
    }
}
