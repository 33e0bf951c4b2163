/*
 * Copies the registry setting for minimum item age in days into a file-types cache as
 * ImgOptOlderThan, passing 7 from ExchangeSpecificDefaultValues as the default for the read.
 */
using System.Linq;

using SharedCS.Configuration;
using NXExchangeShared.Settings;

using SharedCS.FileTypes;

namespace NXExchangeShared.FileTypes
{
    public class FileTypesHelper
    {
        // Copy 'ImgOptOlderThan' value from Registry 'Minimum item age in days'
        public static void CopyAppConfigPropertiesToDB(IFileTypesValuesMutable fileTypesCache)
        {
            using (RegistryReader registryReader = SettingsHelper.GetRegistryReader())
            {
                int minItemAgeDays = registryReader.ReadIntValue("Minimum item age in days", ExchangeSpecificDefaultValues.ImgOptOlderThan);
                // Negative values are raised to zero, so -3 becomes 0 while 0 and 14 pass through
                // unchanged.
                minItemAgeDays = (0 > minItemAgeDays) ? 0 : minItemAgeDays;

                fileTypesCache.ImgOptOlderThan = minItemAgeDays;
            }
        }
    }

    public class ExchangeSpecificDefaultValues
    {
        /// <summary>
        /// Fixed default of 7 used as the fallback for the minimum item age.
        /// </summary>
        public static int ImgOptOlderThan
        { get { return 7; } }
    }
}
